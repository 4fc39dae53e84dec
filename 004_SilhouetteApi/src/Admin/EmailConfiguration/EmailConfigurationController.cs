/*
 * Reads and updates the email configuration on a versioned route. GET hands back whatever the
 * configuration service returns, and PUT, which needs the ManageUsers right, passes a
 * configuration body to the service. Each action turns the service's operation result into an HTTP
 * response through GenerateActionResult, so status codes come from that result and not from this
 * class.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Email;
using Silhouette.Shared;

namespace Silhouette.Api.Admin.EmailConfiguration;

[RoutePrefix("v{version:apiVersion}/emailconfiguration")]
[ApiVersion("4.0")]
public class EmailConfigurationController : GaltetecApiController
{
    private readonly IEmailConfigurationService emailConfigurationService;

    public EmailConfigurationController(IEmailConfigurationService emailConfigurationService)
    {
        this.emailConfigurationService = emailConfigurationService ?? throw new ArgumentNullException(nameof(emailConfigurationService));
    }

    [HttpGet]
    [Route("")]
    [ResponseType(typeof(EmailConfigurationDto))]
    public IHttpActionResult GetEmailConfiguration()
    {
        var response = this.emailConfigurationService.Get();
        return this.GenerateActionResult(response);
    }

    [HttpPut]
    [Route("")]
    [ResponseType(typeof(EmailConfigurationDto))]
    [AuthorizeSilhouetteRights(OrganizationRights.ManageUsers)]
    public IHttpActionResult Put([FromBody] EmailConfigurationDto emailConfiguration)
    {
        // A missing body binds as null and is answered with InvalidParameters, keyed by the DTO
        // type name, without calling the service.
        if(emailConfiguration == null)
        {
            var operationResult = OperationResult.Error(OperationStatus.InvalidParameters, new OperationError(nameof(EmailConfigurationDto), "An Email Configuration must be provided."));
            return this.GenerateActionResult(operationResult);
        }

        // Any validation of the configuration contents is left to the service's Update.
        var response = this.emailConfigurationService.Update(emailConfiguration);
        return this.GenerateActionResult(response);
    }
}
