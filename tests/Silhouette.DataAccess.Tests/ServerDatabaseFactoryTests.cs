using System.Data.SqlClient;
using System.IO;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class ServerDatabaseFactoryTests
    {
        private const string ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=Silhouette;User ID=test;Password=test;Connect Timeout=3;Pooling=false";

        [Fact]
        public void Database_Instance_built_by_the_factory_reaches_SQL_Server_and_ends_in_its_connection_error()
        {
            var previous = Database.DatabaseInstanceRetriever;
            // Each test run gets its own directory under the temp path.
            var database = ServerDatabaseFactory.Create(ConnectionString, Path.Combine(Path.GetTempPath(), "sdr-test"), () => false);
            try
            {
                // Database.Instance goes through the static retriever, so it is swapped for this
                // database and put back in finally.
                Database.DatabaseInstanceRetriever = () => database;

                Assert.Same(database, Database.Instance);
                // AssessmentType.SelectAll reaches the server through Database.Instance, so the
                // SqlException shows the factory's database did the query.
                Assert.ThrowsAny<SqlException>(() => AssessmentType.SelectAll());
            }
            finally
            {
                Database.DatabaseInstanceRetriever = previous;
                // Disposed after the retriever is put back, so nothing can reach a disposed
                // instance through it.
                database.Dispose();
            }
        }
    }
}
