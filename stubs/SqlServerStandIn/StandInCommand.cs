// Part of the SQL Server stand-in: a command that runs on the stand-in connection.
using System;
using System.Collections.Generic;
using System.Data;

namespace SqlServerStandIn
{
    public class StandInCommand : IDbCommand
    {
        private readonly StandInConnection connection;

        internal StandInCommand(StandInConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; } = "";
        public int CommandTimeout { get; set; } = 30;
        public CommandType CommandType { get; set; } = CommandType.Text;
        public IDbConnection Connection { get => connection; set => throw new NotSupportedException(); }
        public IDataParameterCollection Parameters { get; } = new StandInParameterCollection();
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>The rows put in as affected by the call; unset, -1, as a procedure with SET NOCOUNT ON returns.</summary>
        public int ExecuteNonQuery()
        {
            Execute();
            return connection.RowsAffected(connection.Calls[connection.Calls.Count - 1].Name);
        }

        /// <summary>The first column of the first row, or null.</summary>
        public object ExecuteScalar()
        {
            DataTable[] resultSets = Execute();
            return resultSets.Length > 0 && resultSets[0].Rows.Count > 0 && resultSets[0].Columns.Count > 0 ? resultSets[0].Rows[0][0] : null;
        }

        /// <summary>The result sets put in for the call; unanswered, one with no rows.</summary>
        public IDataReader ExecuteReader()
        {
            DataTable[] resultSets = Execute();
            return new DataTableReader(resultSets.Length > 0 ? resultSets : new[] { new DataTable() });
        }

        /// <summary>
        /// The behavior is ignored, so CloseConnection never closes the connection here as it does
        /// with SqlCommand.
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior) { return ExecuteReader(); }
        public void Prepare() { }
        public void Cancel() { }
        public void Dispose() { }
        /// <summary>
        /// Throws here, unlike SqlCommand, which returns a new SqlParameter.
        /// </summary>
        public IDbDataParameter CreateParameter() { throw new NotSupportedException(); }

        private DataTable[] Execute()
        {
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is closed.");
            return connection.Run(this);
        }
    }

    /// <summary>The parameters of a stand-in command, found by name with or without '@'.</summary>
    public class StandInParameterCollection : List<object>, IDataParameterCollection
    {
        public object this[string parameterName]
        {
            get { return this[IndexOf(parameterName)]; }
            set { this[IndexOf(parameterName)] = value; }
        }

        public bool Contains(string parameterName) { return IndexOf(parameterName) >= 0; }

        public int IndexOf(string parameterName)
        {
            return FindIndex(parameter => string.Equals(((IDataParameter)parameter).ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
    }
}
