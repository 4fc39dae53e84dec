/*
 * Serves version 4.0 GET requests for the view log of one object. Callers need the ViewDetails
 * organization right. An empty object Id is rejected before the service is called, and the service
 * result becomes either a paged OK response or the matching error response.
 */
using System;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.ViewLog
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/viewlog")]
    public class ViewLogController : GaltetecApiController
    {
        private readonly IViewLogService viewLogService;

        public ViewLogController(IViewLogService viewLogService)
        {
            this.viewLogService = viewLogService ?? throw new ArgumentNullException(nameof(viewLogService));
        }

        [AuthorizeSilhouetteRights(OrganizationRights.ViewDetails)]
        [Route("")]
        [HttpGet]
        public IHttpActionResult Get(Guid objectId, int page = 0, int pageSize = Constants.DefaultPageSize)
        {
            if (objectId == Guid.Empty)
            {
                // Guid.Empty is what model binding leaves for an absent or default Guid, so it is
                // rejected as BadRequest.
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(objectId), "The Object Id must be a valid Guid."));

                return this.GenerateActionResult(error);
            }

            // No activity type is passed, so this endpoint never narrows by activity.
            var viewLogs = this.viewLogService.Get(objectId, page, pageSize, null);

            // The count given to PagedOk is the size of the returned page, not a total across all
            // pages.
            return viewLogs.Success ?
                this.PagedOk(viewLogs.Result, page, pageSize, viewLogs.Result.Count) :
                this.GenerateActionResult(viewLogs);
        }
    }
}
