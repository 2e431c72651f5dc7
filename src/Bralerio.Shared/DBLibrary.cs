using System;

namespace Bralerio.Shared
{
    public class DBLibrary
    {
        /// <summary>
        /// The value, or the type's default when it is null or DBNull.
        /// </summary>
        public static object IsNull(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return value;
        }
    }
}
