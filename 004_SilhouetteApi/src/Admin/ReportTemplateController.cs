/*
 * Exposes report templates over HTTP, under a versioned route, for listing, reading details,
 * downloading the template file, creating, updating and deleting. Every action except the download
 * hands the request to the injected template service and turns its operation result into a
 * response through the inherited GenerateActionResult. The download builds its response itself. It
 * reads the template's details first, so the file can be named after it, and then asks the service
 * for the template stream.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/reporttemplate")]
    public class ReportTemplateController : GaltetecApiController
    {
        private readonly IReportTemplateService reportTemplateService;

        public ReportTemplateController(IReportTemplateService reportTemplateService)
        {
            // The service is required; a null argument fails construction at once rather than on
            // the first request.
            this.reportTemplateService = reportTemplateService ?? throw new ArgumentNullException(nameof(reportTemplateService));
        }
        [HttpGet]
        [Route("")]
        [AuthorizeSilhouetteRights(OrganizationRights.ReportTemplateAccess)]
        public IHttpActionResult GetReportTemplateInfo()
        {
            var result = reportTemplateService.Get();
            return GenerateActionResult(result);
        }


        [HttpGet]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.ReportTemplateAccess)]
        public IHttpActionResult GetReportTemplateInfo(Guid id)
        {
            var result = reportTemplateService.Get(id);
            return GenerateActionResult(result);
        }

        [HttpGet]
        [Route("{id}/download")]
        [AuthorizeSilhouetteRights(OrganizationRights.ReportTemplateAccess)]
        public HttpResponseMessage GetReportTemplate(Guid id)
        {
            // An empty Guid is rejected with 400 before any lookup, so it never reaches the
            // service.
            if (id == Guid.Empty)
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An report template id must be provided");

            // The details are fetched first because the file name comes from the template's Name;
            // any non-success status here becomes a 404 carrying the service's message.
            var info = reportTemplateService.Get(id);
            if (info.Status != OperationStatus.Success)
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, info.Message);

            var result = reportTemplateService.GetReportTemplate(id);

            if (result.Success)
            {
                // For example, a template named "A/B" downloads as "AB.xml".
                return GetResponseWithAttachment(result.Result, GetValidFileName(info.Result.Name) + ".xml");
            }

            // Only an Error status maps to 500; NotFound and any other failure status fall through
            // to 404.
            switch (result.Status)
            {
                case OperationStatus.Error:
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, result.Message);
                case OperationStatus.NotFound:
                default:
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, result.Message);
            }


        }

        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars reports for the current
        /// platform, so the name can be used in the attachment.
        /// </summary>
        private static string GetValidFileName(string name)
        {
            var invalidNameChars = new string(System.IO.Path.GetInvalidFileNameChars());
            foreach (var invalidChar in invalidNameChars)
            {
                name = name.Replace(invalidChar.ToString(), string.Empty);
            }

            return name;
        }

        [HttpPost]
        [Route("")]
        [AuthorizeSilhouetteRights(OrganizationRights.ReportTemplateAccess)]
        public IHttpActionResult Post([FromBody] ReportTemplateDto reportTemplateDto)
        {
            // Create must not carry an id; the service is then called with a null id, which makes
            // it insert a new record.
            if (reportTemplateDto.Id != null)
                return GenerateActionResult(OperationResult.Error(OperationStatus.ValidationError,
                    "Please do not provide id when creating a new Report template."));

            var result = reportTemplateService.SaveReportTemplate(null, reportTemplateDto.Name,
                reportTemplateDto.Template);
            return GenerateActionResult(result);
        }

        [HttpPut]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.ReportTemplateAccess)]
        public IHttpActionResult Put(Guid id, [FromBody] ReportTemplateDto reportTemplateDto)
        {
            // The body's id must equal the route id, so a body with a null id is rejected here
            // too.
            if (reportTemplateDto.Id != id)
                return GenerateActionResult(OperationResult.Error(OperationStatus.ValidationError,
                    "Report template id in the URI does not match the one in the body."));

            var result = reportTemplateService.SaveReportTemplate(reportTemplateDto.Id, reportTemplateDto.Name,
                    reportTemplateDto.Template);
            return GenerateActionResult(result);

        }

        [HttpDelete]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.ReportTemplateAccess)]
        public IHttpActionResult Delete(Guid id)
        {
            // The service refuses the Standard template and any template still used by assessment
            // type versions, and returns those refusals as validation errors.
            var result = reportTemplateService.DeleteReportTemplate(id);
            return GenerateActionResult(result);
        }
    }
}
