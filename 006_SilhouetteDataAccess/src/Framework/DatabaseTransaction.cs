using System;
using System.Data;
using System.Threading;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Framework
{
    public sealed class DatabaseTransaction : IDisposable
    {
        /// <summary>
        /// The innermost open transaction of the current call flow, so code deeper down can commit
        /// the scope it runs in.
        /// </summary>
        private static readonly AsyncLocal<DatabaseTransaction> CurrentTransaction = new AsyncLocal<DatabaseTransaction>();

        private readonly DatabaseTransaction outer;

        private bool committed;

        private bool rolledBack;

        public DatabaseTransaction( IsolationLevel isolationLevel = IsolationLevel.ReadCommitted )
        {
            Transaction = Database.Instance.BeginTransaction( isolationLevel );
            outer = CurrentTransaction.Value;
            CurrentTransaction.Value = this;
        }

        public IDbTransaction Transaction { get; }

        /// <summary>
        /// Returns null when no transaction is open.
        /// </summary>
        public static DatabaseTransaction GetCurrent()
        {
            return CurrentTransaction.Value;
        }

        public void Commit()
        {
            Database.Instance.CommitTransaction();
            // Set only after the commit call returns, so a failed commit still rolls back.
            this.committed = true;
        }

        /// <summary>
        /// Undoes the work now rather than at Dispose; Dispose then does nothing more.
        /// </summary>
        public void Rollback()
        {
            if( committed || rolledBack )
                return;

            rolledBack = true;
            Database.Instance.RollbackTransaction();
        }

        /// <summary>
        /// Rolls back unless Commit ran, so leaving the scope early or by exception undoes the
        /// work.
        /// </summary>
        public void Dispose()
        {
            if( CurrentTransaction.Value == this )
                CurrentTransaction.Value = outer;

            if( !committed && !rolledBack )
                Database.Instance.RollbackTransaction();
        }
    }
}
