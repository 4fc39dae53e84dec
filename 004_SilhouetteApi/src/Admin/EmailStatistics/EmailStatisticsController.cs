/*
 * Returns email statistics for a date range on a versioned GET route that needs the ManageUsers
 * right, and turns the service's operation result into an HTTP response.
 */
using System;
using Microsoft.Web.Http;
using Silhouette.DataAccess.Domain;
using System.Web.Http;
using System.Web.Http.Description;
using Silhouette.Api.Security.Authorization;

namespace Silhouette.Api.Admin.EmailStatistics;

[RoutePrefix("v{version:apiVersion}/emailstatistics")]
[ApiVersion("4.0")]
public class EmailStatisticsController : GaltetecApiController
{
    private readonly IEmailStatisticsService emailStatisticsService;

    public EmailStatisticsController(IEmailStatisticsService emailStatisticsService)
    {
        this.emailStatisticsService = emailStatisticsService ?? throw new ArgumentNullException(nameof(emailStatisticsService));
    }

    [HttpGet]
    [Route("")]
    [ResponseType(typeof(EmailStatisticsDto))]
    [AuthorizeSilhouetteRights(OrganizationRights.ManageUsers)]
    public IHttpActionResult GetEmailStatistics(DateTime from, DateTime to)
    {
        // Both bounds are converted to UTC first: values of Local or Unspecified kind are shifted
        // by the server's time zone, while Utc values pass through unchanged.
        var response= this.emailStatisticsService.GetEmailStatistics(from.ToUniversalTime(), to.ToUniversalTime());
        return this.GenerateActionResult(response);
    }
}
