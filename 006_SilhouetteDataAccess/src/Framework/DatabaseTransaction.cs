using System;
using System.Data;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Framework
{
    public sealed class DatabaseTransaction : IDisposable
    {
        private bool committed;

        public DatabaseTransaction( IsolationLevel isolationLevel = IsolationLevel.ReadCommitted )
        {
            Transaction = Database.Instance.BeginTransaction( isolationLevel );
        }

        public IDbTransaction Transaction { get; }

        public void Commit()
        {
            Database.Instance.CommitTransaction();
            // Set only after the commit call returns, so a failed commit still rolls back.
            this.committed = true;
        }

        /// <summary>
        /// Rolls back unless Commit ran, so leaving the scope early or by exception undoes the
        /// work.
        /// </summary>
        public void Dispose()
        {
            if( !committed )
                Database.Instance.RollbackTransaction();
        }
    }
}
