using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.Email.Tests
{
    public class EmailConfigurationServiceTests
    {
        [Fact]
        public void Get_hides_the_stored_password_and_tells_whether_one_is_set()
        {
            // Stored names map onto the DTO: SmtpServer becomes SmtpHost and SmtpReplyToAddress
            // becomes Sender.
            var repository = new StoredConfiguration(new EmailConfiguration
            {
                IsEnabled = true,
                SmtpServer = "smtp.example.org",
                SmtpPort = 587,
                SmtpReplyToAddress = "connect@example.org",
                SmtpUsername = "connect",
                SmtpPassword = "secret",
                SmtpUseSsl = true
            });

            var result = new EmailConfigurationService(new EmailConfigurationValidator(), repository).Get();

            Assert.True(result.Success);
            Assert.Equal("smtp.example.org", result.Result.SmtpHost);
            Assert.Equal("connect@example.org", result.Result.Sender);
            Assert.Equal(587, result.Result.SmtpPort);
            // The password never leaves the service; PasswordHasBeenSet is the only sign that one
            // is stored.
            Assert.Equal(string.Empty, result.Result.Password);
            Assert.True(result.Result.PasswordHasBeenSet);
            // A self-managed configuration (IsHosted left false) can be updated and has no hosted
            // admin addresses.
            Assert.True(result.Result.CanUpdate);
            Assert.False(result.Result.HasHostedAdminEmailAddresses);
        }

        [Fact]
        public void Update_stores_a_valid_configuration_and_returns_what_was_stored()
        {
            var repository = new StoredConfiguration(new EmailConfiguration());
            var dto = new EmailConfigurationDto
            {
                Sender = "connect@example.org",
                SmtpHost = "smtp.example.org",
                Username = "connect",
                Password = "secret",
                SmtpPort = 25,
                Enabled = true
            };

            var result = new EmailConfigurationService(new EmailConfigurationValidator(), repository).Update(dto);

            Assert.True(result.Success);
            // The DTO's password reaches the repository, yet the returned DTO blanks it again,
            // exactly as Get does.
            Assert.Equal("secret", repository.Stored.SmtpPassword);
            Assert.Equal("smtp.example.org", repository.Stored.SmtpServer);
            Assert.Equal(string.Empty, result.Result.Password);
            Assert.True(result.Result.PasswordHasBeenSet);
        }

        [Fact]
        public void Update_refuses_a_hosted_configuration_and_an_invalid_one_without_storing()
        {
            var hosted = new StoredConfiguration(new EmailConfiguration { IsHosted = true });
            var refusedHosted = new EmailConfigurationService(new EmailConfigurationValidator(), hosted)
                .Update(new EmailConfigurationDto());

            var selfManaged = new StoredConfiguration(new EmailConfiguration());
            var refusedInvalid = new EmailConfigurationService(new EmailConfigurationValidator(), selfManaged)
                .Update(new EmailConfigurationDto { Sender = "connect@example.org", SmtpPort = 0 });

            // A hosted configuration is refused with Error status but no field errors, before any
            // validation is run.
            Assert.Equal(OperationStatus.Error, refusedHosted.Status);
            Assert.Empty(refusedHosted.Errors);
            // Updated stays null only if UpdateConfiguration was never called, so this proves
            // nothing was written.
            Assert.Null(hosted.Updated);
            Assert.Equal(OperationStatus.Error, refusedInvalid.Status);
            // Only Sender is given and the port is 0. Errors come back in validator order: host,
            // username, password, then port.
            Assert.Equal(
                new[] { "SmtpHost", "Username", "Password", "SmtpPort" },
                refusedInvalid.Errors.Select(e => e.Field));
            Assert.Null(selfManaged.Updated);
        }

        [Fact]
        public void Validator_accepts_a_blank_password_once_one_is_set_and_ports_1_to_65535()
        {
            var validator = new EmailConfigurationValidator();
            // PasswordHasBeenSet lets a blank password pass, so each case below differs only in
            // its port.
            EmailConfigurationDto Dto(int port) => new EmailConfigurationDto
            {
                Sender = "connect@example.org",
                SmtpHost = "smtp.example.org",
                Username = "connect",
                PasswordHasBeenSet = true,
                SmtpPort = port
            };

            // Port bounds are inclusive: 1 and 65535 pass, 65536 is refused.
            Assert.Empty(validator.CanUpdate(Dto(1)));
            Assert.Empty(validator.CanUpdate(Dto(65535)));
            Assert.Equal("SmtpPort", Assert.Single(validator.CanUpdate(Dto(65536))).Field);
            // A null DTO yields a single error naming the whole configuration instead of throwing.
            Assert.Equal("emailConfiguration", Assert.Single(validator.CanUpdate(null)).Field);
        }

        /// <summary>
        /// Stored starts as the given configuration. Updated is set only by UpdateConfiguration,
        /// which tells a read apart from a write.
        /// </summary>
        private sealed class StoredConfiguration : IEmailConfigurationRepository
        {
            public StoredConfiguration(EmailConfiguration stored)
            {
                this.Stored = stored;
            }

            public EmailConfiguration Stored { get; private set; }

            public EmailConfiguration Updated { get; private set; }

            public EmailConfiguration GetConfiguration()
            {
                return this.Stored;
            }

            public EmailConfiguration UpdateConfiguration(EmailConfiguration configuration)
            {
                this.Updated = configuration;
                this.Stored = configuration;
                return configuration;
            }
        }
    }
}
