// Part of the SQL Server stand-in: one command that ran on it, as it was after the call.
using System.Collections.Generic;
using System.Data;

namespace SqlServerStandIn
{
    public class Call
    {
        public Call(string name, string text, CommandType type, bool inTransaction, IDataParameterCollection parameters)
        {
            Name = name;
            Text = text;
            Type = type;
            InTransaction = inTransaction;
            Parameters = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (IDataParameter parameter in parameters)
                    Parameters[parameter.ParameterName] = parameter.Value;
            }
        }

        public string Name { get; }
        public string Text { get; }
        public CommandType Type { get; }
        public bool InTransaction { get; }

        /// <summary>The parameters' names and values after the call, in the order they were given.</summary>
        public Dictionary<string, object> Parameters { get; }

        public object this[string parameterName] => Parameters[parameterName];

        public override string ToString()
        {
            List<string> values = new List<string>();
            foreach (KeyValuePair<string, object> parameter in Parameters)
                values.Add(parameter.Key + "=" + parameter.Value);
            return Name + (InTransaction ? " [trans]" : "") + (values.Count > 0 ? " " + string.Join(", ", values) : "");
        }
    }
}
