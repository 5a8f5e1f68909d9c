/*
 * Class-only sqlite-net table attribute, built either with a table name or with no name argument.
 */
using System;
using SQLite;

namespace CalraTo.Data.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CalraToDbTableAttribute : TableAttribute
    {
        public CalraToDbTableAttribute(string name) : base(name)
        {
        }

        public CalraToDbTableAttribute() : base("")
        {
        }
    }
}
