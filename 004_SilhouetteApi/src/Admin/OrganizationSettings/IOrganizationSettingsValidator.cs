/*
 * Returns the errors that would prevent the given organization settings from being updated.
 */
using System.Collections.Generic;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin.OrganizationSettings;

public interface IOrganizationSettingsValidator
{
    IReadOnlyList<OperationError> CanUpdate(OrganizationSettingsDto settings);
}
