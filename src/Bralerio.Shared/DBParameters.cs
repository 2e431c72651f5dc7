using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bralerio.Shared
{
    /// <summary>
    /// The parameters of a call, found by position or by name.
    /// </summary>
    public class DBParameters : List<DBParameter>
    {
        public void Add(string name, object value)
        {
            Add(new DBParameter(name, value));
        }

        /// <summary>
        /// The parameter of the given name, or null when there is none.
        /// </summary>
        [IndexerName("ByName")]
        public DBParameter this[string name]
        {
            get { return Find(delegate(DBParameter parameter) { return string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase); }); }
        }

        public DBParameter Item(string name)
        {
            return this[name];
        }

        public DBParameter Item(int index)
        {
            return this[index];
        }
    }
}
