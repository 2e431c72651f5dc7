// A plain stand-in for SQL Server and the VMGold databases' stored procedures, which can't be had here
// and would outgrow all their callers. It is an ADO.NET connection that holds no business rules: it
// records every command run on it as a Call, and answers a call only with the result sets, output values
// and affected-row counts that its user put in under the procedure's name (or, for plain SQL, a name that appears in it).
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class StandInConnection : IDbConnection
    {
        private readonly Dictionary<string, DataTable[]> answers = new Dictionary<string, DataTable[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Tuple<string, string, object[]>> outputs = new List<Tuple<string, string, object[]>>();
        private readonly Dictionary<string, int[]> rowsAffected = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every command run, COMMIT and ROLLBACK, in order.</summary>
        public List<Call> Calls { get; } = new List<Call>();

        public string ConnectionString { get; set; } = "";
        /// <summary>
        /// Fixed at 15 whatever ConnectionString says; SqlConnection reads Connect Timeout from it.
        /// </summary>
        public int ConnectionTimeout => 15;
        public string Database => "";
        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        /// <summary>The result sets that the procedure (or a plain statement naming it) returns.</summary>
        public void Answer(string name, params DataTable[] resultSets)
        {
            answers[name] = resultSets;
        }

        /// <summary>The value that the procedure sets in an output parameter; several go to successive calls, the last to the rest.</summary>
        public void Output(string name, string parameterName, params object[] values)
        {
            outputs.Add(Tuple.Create(name, parameterName.TrimStart('@'), values));
        }

        /// <summary>The rows that successive calls of the procedure report as affected, the last count for the rest; unset, -1.</summary>
        public void Affected(string name, params int[] rowCounts)
        {
            rowsAffected[name] = rowCounts;
        }

        /// <summary>The calls of that name, in order.</summary>
        public List<Call> CallsTo(string name)
        {
            return Calls.FindAll(call => string.Equals(call.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Never fails here; SqlConnection throws when the connection string is unset or the
        /// connection is already open.
        /// </summary>
        public void Open() { State = ConnectionState.Open; }
        public void Close() { State = ConnectionState.Closed; }
        public void Dispose() { Close(); }
        /// <summary>
        /// Throws here, unlike SqlConnection, which switches to the named database.
        /// </summary>
        public void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        public IDbTransaction BeginTransaction() { return new StandInTransaction(this); }
        public IDbTransaction BeginTransaction(IsolationLevel il) { return new StandInTransaction(this); }
        public IDbCommand CreateCommand() { return new StandInCommand(this); }

        /// <summary>
        /// The procedure a command runs: the last dotted part of a stored procedure's text, or of the name that
        /// follows EXEC/EXECUTE or starts the text; any other SQL is named by its own text.
        /// </summary>
        public static string NameOf(CommandType type, string text)
        {
            string name = text.Trim();
            if (type != CommandType.StoredProcedure)
            {
                Match match = Regex.Match(name, @"^(?:EXEC(?:UTE)?\s+([\w\[\]\.]+)|([\w\[\]]+(?:\.[\w\[\]]*)+))", RegexOptions.IgnoreCase);
                if (!match.Success)
                    return name;
                name = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
            }
            return name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']', ' ');
        }

        internal void Record(Call call)
        {
            Calls.Add(call);
        }

        /// <summary>The rows that the last call of that name reports as affected.</summary>
        internal int RowsAffected(string name)
        {
            int[] rowCounts;
            return rowsAffected.TryGetValue(name, out rowCounts) ? OfCall(rowCounts, CallsTo(name).Count - 1) : -1;
        }

        private static T OfCall<T>(T[] values, int call)
        {
            return values[Math.Min(call, values.Length - 1)];
        }

        /// <summary>
        /// Runs a command: sets the output values put in for it, records it, and returns fresh copies of its result sets.
        /// </summary>
        internal DataTable[] Run(StandInCommand command)
        {
            string name = NameOf(command.CommandType, command.CommandText);
            bool isProcedure = name != command.CommandText.Trim();
            int call = CallsTo(name).Count;
            foreach (Tuple<string, string, object[]> output in outputs)
            {
                if (string.Equals(output.Item1, name, StringComparison.OrdinalIgnoreCase) && command.Parameters.Contains(output.Item2))
                    ((IDataParameter)command.Parameters[output.Item2]).Value = OfCall(output.Item3, call);
            }
            Calls.Add(new Call(name, command.CommandText, command.CommandType, command.Transaction != null, command.Parameters));

            DataTable[] resultSets;
            if (!answers.TryGetValue(name, out resultSets) && !isProcedure)
            {
                foreach (KeyValuePair<string, DataTable[]> answer in answers)
                {
                    if (Regex.IsMatch(command.CommandText, @"\b" + Regex.Escape(answer.Key) + @"\b", RegexOptions.IgnoreCase))
                    {
                        resultSets = answer.Value;
                        break;
                    }
                }
            }
            return Array.ConvertAll(resultSets ?? new DataTable[0], table => table.Copy());
        }
    }
}
