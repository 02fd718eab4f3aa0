/*
 * An exception that carries a message and, optionally, the Fpxx invoice record.
 */
using System;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.TaxDevice
{
	public class DatabaseException : Exception
	{
		public DatabaseException(string message) : base(message)
		{
		}

		public Fpxx Fpxx { get; set; }
	}
}
