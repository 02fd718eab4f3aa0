/*
 * Exception type that carries only a message, which it passes directly to the Exception base.
 */
using System;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class NeedStopServiceException : Exception
    {
        public NeedStopServiceException(string errormsg) : base(errormsg)
        {

        }
    }
}
