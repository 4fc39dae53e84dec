using System;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Threading.Tasks;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.Email.Tests
{
    /// <summary>
    /// The email settings live in SQL Server's environment variables; here the settings are read over
    /// a connection to this machine, where no SQL Server listens.
    /// </summary>
    public class SqlServerConfigurationTests
    {
        /// <summary>
        /// Port 1 on loopback has no SQL Server. The 2-second connect timeout keeps the failure
        /// quick.
        /// </summary>
        private const string ConnectionString =
            "Data Source=127.0.0.1,1;Initial Catalog=Silhouette;User ID=silhouette;Password=unused;Connect Timeout=2";

        [Fact]
        public async Task Settings_are_read_from_SQL_Server_and_its_connection_error_ends_a_send_as_a_general_failure()
        {
            // A static hook shared by every test, so it is reset to null in finally.
            EnvironmentVariable.GetDatabaseValue =
                name => EnvironmentVariable.GetDatabaseValueDirect(ConnectionString, name);
            try
            {
                var repository = new EmailConfigurationRepository();

                // Get lets the SqlException through unchanged.
                Assert.Throws<SqlException>(
                    () => new EmailConfigurationService(new EmailConfigurationValidator(), repository).Get());
                // Sending wraps the same SqlException in EmailFailedToSendException with
                // GeneralFailure.
                var sendFailure = await Assert.ThrowsAsync<EmailFailedToSendException>(
                    () => new EmailSender(repository).SendAsync(
                        Guid.NewGuid(), EmailType.Welcome, "clinician@example.org", "Subject", "<p>Body</p>"));
                Assert.Equal(SmtpStatusCode.GeneralFailure, sendFailure.SmtpStatusCode);
                Assert.IsType<SqlException>(sendFailure.InnerException);
            }
            finally
            {
                EnvironmentVariable.GetDatabaseValue = null;
            }
        }
    }
}
