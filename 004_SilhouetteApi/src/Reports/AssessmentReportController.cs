/*
 * Serves assessment reports under version 4.0 of the API. One action returns the generated PDF as
 * a file download, and the other returns the data used to build the report's name. Both actions
 * require read rights on the assessment resource. Both hand the work to injected services and turn
 * the services' operation results into HTTP responses.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Reports
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/assessmentreport")]
    public class AssessmentReportController : GaltetecApiController
    {
        /// <summary>
        /// Produces the PDF for an assessment; Get reads Status, Result.Content and Result.FileName
        /// from its result.
        /// </summary>
        private readonly IAssessmentReportService assessmentReportService;
        /// <summary>
        /// Supplies the name data that GetReportNameData passes on unchanged to
        /// GenerateActionResult.
        /// </summary>
        private readonly IAssessmentReportNameService assessmentReportNameService;

        public AssessmentReportController(IAssessmentReportService assessmentReportService, IAssessmentReportNameService assessmentReportNameService)
        {
            this.assessmentReportService = assessmentReportService;
            this.assessmentReportNameService = assessmentReportNameService;
        }

        /// <summary>
        /// Create an assessments PDF report
        /// </summary>
        /// <returns>PDF report content</returns>
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(AssessmentRights.Read)]
        [Route("{id}")]
        [HttpGet]
        public HttpResponseMessage Get(Guid id)
        {
            var result = this.assessmentReportService.CreateReport(id);

            // Only NotFound, InternalError and Ok are mapped to responses; any other status the
            // service reports reaches the default branch and throws.
            switch (result.Status)
            {
                case OperationStatus.NotFound:
                    return new HttpResponseMessage(HttpStatusCode.NotFound);

                case OperationStatus.InternalError:
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);

                case OperationStatus.Ok:
                    var response = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new ByteArrayContent(result.Result.Content)
                    };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    // The "attachment" disposition together with the service's file name makes
                    // clients save the bytes as a named file rather than display them inline.
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = result.Result.FileName
                    };
                    return response;

                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Create an assessments PDF report name
        /// </summary>
        /// <returns>PDF report name</returns>
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(AssessmentRights.Read)]
        [Route("{id}/name")]
        [HttpGet]
        public IHttpActionResult GetReportNameData(Guid id)
        {
            var result = this.assessmentReportNameService.GetReportNameData(id);
            return this.GenerateActionResult(result);
        }
    }

    public class AssessmentReportDetails
    {
        public Guid Id { get; set; }

        public string Title { get; set; }
    }
}
