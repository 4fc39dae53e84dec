/*
 * Reads and updates organization settings on a versioned route. GET returns the service's current
 * settings, and PUT, which needs the ManageUsers right, hands a settings DTO to the service, which
 * validates and saves it. Both results are turned into HTTP responses through
 * GenerateActionResult.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.OrganizationSettings;

[RoutePrefix("v{version:apiVersion}/organizationsettings")]
[ApiVersion("4.0")]
public class OrganizationSettingsController : GaltetecApiController
{
    private readonly IOrganizationSettingsService orgSettingsService;

    public OrganizationSettingsController(IOrganizationSettingsService orgSettingsService, Shared.Settings.OrganisationSettings orgSettings)
    {
        this.orgSettingsService = orgSettingsService ?? throw new ArgumentNullException(nameof(orgSettingsService));
    }

    [HttpGet]
    [Route("")]
    public IHttpActionResult Get()
    {
        var getResponse = this.orgSettingsService.Get();
        return this.GenerateActionResult(getResponse);
    }

    [HttpPut]
    [Route("")]
    [AuthorizeSilhouetteRights(OrganizationRights.ManageUsers)]
    [ResponseType(typeof(OrganizationSettingsDto))]
    public IHttpActionResult Put([FromBody] OrganizationSettingsDto settings)
    {
        if (settings == null)
        {
            // A missing body is answered with InvalidParameters under the key "settings" without
            // calling the service.
            var operationResult = OperationResult.Error(OperationStatus.InvalidParameters, new OperationError("settings", "A OrganizationSettings dto must be provided."));
            return this.GenerateActionResult(operationResult);
        }

        // Validation failures come back from the service as an InvalidParameters result, not as an
        // exception.
        var updateResult = this.orgSettingsService.Update(settings);
        return this.GenerateActionResult(updateResult);
    }
}
