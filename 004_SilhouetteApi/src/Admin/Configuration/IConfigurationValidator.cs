/*
 * Checks a full configuration, or only its mobile 3D section, and returns the errors that block
 * the update.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin.Configuration;

public interface IConfigurationValidator
{
    IReadOnlyList<OperationError> CanUpdate(ConfigurationDto configuration);
    IReadOnlyList<OperationError> CanUpdateMobile3D(Mobile3DConfiguration configuration);
}
