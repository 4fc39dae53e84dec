/*
 * Declares a check that returns the operation errors found for a proposed email configuration
 * update.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Email
{
    public interface IEmailConfigurationValidator
    {
        IReadOnlyList<OperationError> CanUpdate(EmailConfigurationDto emailConfiguration);
    }
}
