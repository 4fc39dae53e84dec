/*
 * Serves an HTTP GET that exports one assessment type as a zip attachment. The type is looked up
 * through the assessment type service using the caller's filter. Its resolved version id goes to
 * the import/export component, and the attachment is named from the type's name and definition
 * version. Each stage fails in its own way: an empty id gives 400, a failed lookup becomes a
 * response built from the service result, and a null export stream gives 404.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Admin;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/assessmenttypeexport")]
    public class AssessmentTypeExportController : GaltetecApiController
    {

        private readonly IAssessmentTypeImportExport assessmentTypeImportExport;
        private readonly IAssessmentTypeService assessmentTypeService;

        public AssessmentTypeExportController(IAssessmentTypeImportExport assessmentTypeImportExport,
                                              IAssessmentTypeService assessmentTypeService)
        {
            this.assessmentTypeImportExport = assessmentTypeImportExport ?? throw new ArgumentNullException(nameof(assessmentTypeImportExport));
            this.assessmentTypeService = assessmentTypeService ?? throw new ArgumentNullException(nameof(assessmentTypeService));
        }

        /// <summary>
        /// Only callers holding the administrative-controls write right reach this action; the
        /// filter is bound from the query string.
        /// </summary>
        [AuthorizeSilhouetteRights(OrganizationRights.AdministrativeControlsWrite)]
        [Route("{id}"), HttpGet]
        public HttpResponseMessage Get(Guid id, [FromUri] GetAssessmentTypeFilter filter)
        {
            // The empty Guid is rejected here, before any service call, so the lookup only ever
            // sees a real id.
            if (id == Guid.Empty)
            {
                return ControllerContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"An assessment type id must be provided");
            }

            var assessmentTypeResult = assessmentTypeService.Get(id, filter);

            if (!assessmentTypeResult.Success)
            {
                return CreateHttpResponseMessage(assessmentTypeResult);
            }

            // The service result supplies the version id, so the filter decides which version of
            // the type gets exported.
            var stream = assessmentTypeImportExport.Export(assessmentTypeResult.Result.GetAssessmentTypeVersionId());

            if (stream == null)
            {
                return ControllerContext.Request.CreateErrorResponse(HttpStatusCode.NotFound, $"No assessment found with {assessmentTypeResult.Result.GetAssessmentTypeVersionId()}");
            }

            var definitionVersion = assessmentTypeResult.Result.DefinitionVersion;

            var version = $"v{definitionVersion}";

            // The file name gets either "v" plus the number or "draft". For example, definition
            // version 3 of a type named Falls gives Falls_v3.zip, while the draft version gives
            // Falls_draft.zip.
            if (definitionVersion == AssessmentTypeVersion.DraftVersion) version = "draft";

            return GetResponseWithAttachment(stream, $"{assessmentTypeResult.Result.Name}_{version}.zip");
        }
    }
}
