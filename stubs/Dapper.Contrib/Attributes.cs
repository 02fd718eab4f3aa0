// Stand-in for Dapper.Contrib.Extensions (not served here): the attributes PrintLogModel uses.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>Names the table a class maps to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; }
    }

    /// <summary>Marks the key column that the database fills.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }
}
