using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides all repository methods relating to <see cref="EmailConfiguration"/> objects.
    /// </summary>
    public interface IEmailConfigurationRepository
    {
        /// <summary>
        /// Gets the global, singleton, email configuration.
        /// </summary>
        /// <returns>the global, singleton, configuration.</returns>
        EmailConfiguration GetConfiguration();

        /// <summary>
        /// Updates the global, singleton configuration.
        /// </summary>
        /// <returns>the updated configuration.</returns>
        EmailConfiguration UpdateConfiguration(EmailConfiguration configuration);
    }
}
