using System;
using System.Data;

namespace Bralerio.Shared.DataAccess
{
    /// <summary>
    /// Runs the DAL's commands on one connection to the application database in use.
    /// </summary>
    public class DataLib
    {
        private IDbConnection connection = null;
        private string dbInUse = "";

        public DataLib(IDbConnection connection, string dbInUse)
        {
            this.connection = connection;
            this.dbInUse = dbInUse;
        }

        /// <summary>
        /// Name of the application database in use.
        /// </summary>
        public string DBInUse
        {
            get { return dbInUse; }
        }

        /// <summary>
        /// The connection, opened if it is closed.
        /// </summary>
        public IDbConnection GetConnection()
        {
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection;
        }

        public DataTable GetDataTable(string commandText)
        {
            return GetDataTable((IDbTransaction)null, commandText);
        }

        public DataTable GetDataTable(string commandText, string tableName)
        {
            DataTable table = GetDataTable((IDbTransaction)null, commandText);
            table.TableName = tableName;
            return table;
        }

        /// <summary>
        /// The first result set, in a table of its own that the caller may add to its DataSet.
        /// </summary>
        public DataTable GetDataTable(IDbTransaction trans, string commandText)
        {
            DataSet dataSet = ExecuteDataset(trans, CommandType.Text, commandText);
            DataTable table = dataSet.Tables[0];
            dataSet.Tables.Remove(table);
            return table;
        }

        public DataSet ExecuteDataset(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return ExecuteDataset(null, commandType, commandText, parameters);
        }

        /// <summary>
        /// Runs the command and loads each of its result sets into a table named as a data adapter names them.
        /// </summary>
        public DataSet ExecuteDataset(IDbTransaction trans, CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return Execute(trans, commandType, commandText, parameters, delegate(IDbCommand command)
            {
                DataSet dataSet = new DataSet();
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (!reader.IsClosed)
                    {
                        DataTable table = new DataTable(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                        table.Load(reader);
                        dataSet.Tables.Add(table);
                    }
                }
                return dataSet;
            });
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return ExecuteNonQuery(null, commandType, commandText, parameters);
        }

        public int ExecuteNonQuery(IDbTransaction trans, CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return Execute(trans, commandType, commandText, parameters, delegate(IDbCommand command) { return command.ExecuteNonQuery(); });
        }

        public object ExecuteScalar(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return ExecuteScalar(null, commandType, commandText, parameters);
        }

        public object ExecuteScalar(IDbTransaction trans, CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return Execute(trans, commandType, commandText, parameters, delegate(IDbCommand command) { return command.ExecuteScalar(); });
        }

        /// <summary>
        /// Runs a command holding the given parameters, then frees them so that the caller can pass the same
        /// objects to another command.
        /// </summary>
        private T Execute<T>(IDbTransaction trans, CommandType commandType, string commandText, IDbDataParameter[] parameters, Func<IDbCommand, T> run)
        {
            IDbCommand command = null;
            try
            {
                command = CreateCommand(trans, commandType, commandText, parameters);
                return run(command);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (command != null)
                {
                    command.Parameters.Clear();
                }
                command = null;
            }
        }

        /// <summary>
        /// A command on the connection, or on the transaction given and joined to it, holding the given parameters.
        /// </summary>
        private IDbCommand CreateCommand(IDbTransaction trans, CommandType commandType, string commandText, IDbDataParameter[] parameters)
        {
            IDbCommand command = (trans == null ? GetConnection() : trans.Connection).CreateCommand();
            command.Transaction = trans;
            command.CommandType = commandType;
            command.CommandText = commandText;
            if (parameters != null)
            {
                foreach (IDbDataParameter parameter in parameters)
                {
                    if (parameter != null)
                    {
                        command.Parameters.Add(parameter);
                    }
                }
            }
            return command;
        }
    }
}
