/*
 * Holds the connection, and optionally the transaction, that a command should run on, and records
 * whether disposing the wrapper also disposes the connection. The transaction form never disposes
 * the connection, leaving that to whoever owns the transaction.
 */
using System;
using System.Data.SqlClient;

namespace Silhouette.DataAccess.Framework
{
    //This class is used to plug in a sqltransaction as well as an sqlconnection. 
    public class ConnectionWrapper : IDisposable
    {
        /// <summary>
        /// Taken either from the caller or from the transaction's own connection, so both always
        /// refer to the same session.
        /// </summary>
        private readonly SqlConnection connection;
        /// <summary>
        /// True only when the wrapper owns the connection and should dispose it in Dispose.
        /// </summary>
        private readonly bool closeConnection;
        private readonly SqlTransaction transaction;

        public ConnectionWrapper(SqlConnection connection, bool closeConnection)
        {
            this.connection = connection ?? throw new ArgumentNullException("connection");
            this.closeConnection = closeConnection;
        }

        public ConnectionWrapper(SqlTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if (transaction.Connection == null)
            {
                throw new ArgumentException("The transaction must be associated with a connection");
            }

            this.connection = transaction.Connection;    
            this.transaction = transaction;
            // The transaction's owner controls the connection's lifetime, so disposing this
            // wrapper must not close it.
            this.closeConnection = false;
        }

        public void Dispose()
        {
            if (closeConnection)
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Opens the connection on first use if it is Closed; any other state, such as Broken, is
        /// returned as is.
        /// </summary>
        public SqlConnection Connection { 
            get { 
                if(connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }
                return connection; } }

        public SqlTransaction Transaction { get { return transaction; } }
    }
}
