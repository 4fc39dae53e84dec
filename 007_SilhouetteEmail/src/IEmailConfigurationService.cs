/*
 * Declares getting and updating email configuration, each wrapped in an operation result.
 */
using Silhouette.Common.OperationHandling;

namespace Silhouette.Email
{
    public interface IEmailConfigurationService
    {
        IOperationResult<EmailConfigurationDto> Get();

        IOperationResult<EmailConfigurationDto> Update(EmailConfigurationDto emailConfiguration);
    }
}
