// Part of the SQL Server stand-in: a transaction whose commit and rollback are recorded as calls.
using System;
using System.Data;

namespace SqlServerStandIn
{
    public class StandInTransaction : IDbTransaction
    {
        private readonly StandInConnection connection;
        private bool completed;

        internal StandInTransaction(StandInConnection connection)
        {
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("BeginTransaction requires an open connection.");
            this.connection = connection;
        }

        public IDbConnection Connection => completed ? null : connection;
        public IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;

        public void Commit() { Complete("COMMIT"); }
        public void Rollback() { Complete("ROLLBACK"); }
        /// <summary>
        /// Dispose does nothing in this stub, so an uncompleted transaction is not rolled back,
        /// unlike SqlTransaction.Dispose.
        /// </summary>
        public void Dispose() { }

        private void Complete(string name)
        {
            if (completed)
                throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
            completed = true;
            connection.Record(new Call(name, name, CommandType.Text, true, null));
        }
    }
}
