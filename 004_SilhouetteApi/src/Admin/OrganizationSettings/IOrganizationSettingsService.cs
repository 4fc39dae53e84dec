/*
 * Reads and updates the organization-wide settings, and the update returns the resulting settings
 * inside an operation result.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin.OrganizationSettings;

public interface IOrganizationSettingsService
{
    IOperationResult<OrganizationSettingsDto> Get();

    IOperationResult<OrganizationSettingsDto> Update(OrganizationSettingsDto settings);
}
