/*
 * Serves the versioned assessmenttype routes: reading assessment types, creating, updating,
 * importing, publishing, retiring, deleting and reordering them, and checking a report name
 * template. Each action makes at most a few request checks, then hands off to one of three
 * injected services: IAssessmentTypeService for most work, IAssessmentTypeImportExport for file
 * import and IAssessmentActionConditionService for template checks. GenerateActionResult from the
 * base controller turns each service result into the HTTP response. Every action that changes data
 * requires the ManageLibrary organisation right; the three GET actions declare no rights attribute
 * here.
 */
using log4net;
using Microsoft.Web.Http;
using Silhouette.Api.Admin;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using static Silhouette.DataAccess.Domain.AssessmentType;
using System;
using System.IO;
using System.Net.Http;
using System.Web.Http;
using Silhouette.Api.Wound;

namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    /// Controller for the lifecycle of an assessment type
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/assessmenttype")]
    public class AssessmentTypeController : GaltetecApiController
    {
        private readonly IAssessmentTypeService assessmentTypeService;
        /// <summary>
        /// Used only to validate report name templates.
        /// </summary>
        private readonly IAssessmentActionConditionService conditionService;
        /// <summary>
        /// Used only by Import.
        /// </summary>
        private readonly IAssessmentTypeImportExport assessmentTypeImportExport;

        public AssessmentTypeController(IAssessmentTypeService assessmentTypeService,
            IAssessmentActionConditionService assessmentActionConditionService,
            IAssessmentTypeImportExport assessmentTypeImportExport)
        {
            // Each dependency is checked at construction, so a missing one fails when the
            // controller is built rather than on the first request that needs it.
            this.assessmentTypeService = assessmentTypeService ?? throw new ArgumentNullException(nameof(assessmentTypeService));
            conditionService = assessmentActionConditionService ?? throw new ArgumentNullException(nameof(assessmentActionConditionService));
            this.assessmentTypeImportExport = assessmentTypeImportExport ?? throw new ArgumentNullException(nameof(assessmentTypeImportExport));
        }
        
        /// <summary>
        /// Gets a single assessment type by ID and version type
        /// </summary>
        /// <param name="id">The assessment type id</param>
        /// <param name="filter">Optional filter for loading specific dependencies</param>
        [Route("{id}")]
        [HttpGet]
        public IHttpActionResult Get(Guid id, [FromUri] GetAssessmentTypeFilter filter)
        {
            // The filter binds from the query string and is passed through unchanged.
            var result = assessmentTypeService.Get(id, filter);
            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Gets all assessment types for the organisation
        /// </summary>
        [Route("")]
        [HttpGet]
        public IHttpActionResult Get([FromUri] GetAllAssessmentTypeFilter filter = null)
        {
            // A null filter skips straight to the default listing below.
            if (filter != null)
            {
                // An AssessmentTypeId takes precedence over every other filter value: that one
                // type's versions are returned and Type and IncludeStatistics are ignored.
                if (filter.AssessmentTypeId.HasValue)
                {
                    var assessmentTypeVersionsResult =
                        assessmentTypeService.GetByAssessmentTypeId(filter.AssessmentTypeId.Value);
                    return GenerateActionResult(assessmentTypeVersionsResult);
                }
            }
            
            // With no filter or no Type, Active versions are listed, and statistics are left out
            // unless IncludeStatistics is true; a filter with only IncludeStatistics=true lists
            // Active versions with statistics.
            var versionType = filter?.Type ?? AssessmentTypeVersionType.Active;
            var result = assessmentTypeService.GetAll(versionType, filter?.IncludeStatistics ?? false);
            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Gets all assessment types for the organisation using a specified attribute set
        /// </summary>
        [Route("attributeset/{attributeSetId}")]
        [HttpGet]
        public IHttpActionResult Get(Guid attributeSetId)
        {
            // The attributeset/ prefix keeps this route apart from the {id} route above.
            var result = assessmentTypeService.GetForAttributeSet(attributeSetId);
            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Updates an assessment type
        /// </summary>
        /// <param name="id">The assessment type ID to update</param>
        /// <param name="assessmentTypeDto">The draft definition for the assessment type</param>
        [HttpPut, Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult Put(Guid id, [FromBody] AssessmentTypeDto assessmentTypeDto)
        {
            // A missing body is reported as an Invalid result against AssessmentTypeDto rather
            // than a bare 400, giving clients the same error shape as other validation failures.
            if (assessmentTypeDto == null)
            {
                var badRequestResult = OperationResult.Error(
                    OperationStatus.Invalid,
                    new OperationError(nameof(AssessmentTypeDto), "An assessment type must be provided."));
                return GenerateActionResult(badRequestResult);
            }

            // The body Id must be present and equal to the route id: for route id X, a body Id of
            // X passes, while a body Id of Y or no Id is rejected as Invalid against the Id field
            // before the service is called.
            if (!assessmentTypeDto.Id.HasValue || !assessmentTypeDto.Id.Equals(id))
            {
                var badRequestResult = OperationResult.Error(
                    OperationStatus.Invalid,
                    new OperationError(nameof(assessmentTypeDto.Id), "An Id must be provided to update an assessment type."));
                return GenerateActionResult(badRequestResult);
            }

            var result = assessmentTypeService.Update(assessmentTypeDto);
            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Save a new assessment type
        /// </summary>
        /// <param name="assessmentTypeDto">The definition for the assessment type</param>
        [Route("")]
        [HttpPost]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult Post([FromBody] AssessmentTypeDto assessmentTypeDto)
        {
            if (assessmentTypeDto == null)
            {
                var badRequestResult = OperationResult.Error(
                    OperationStatus.Invalid,
                    new OperationError(nameof(AssessmentTypeDto), "An assessment type must be provided."));
                return GenerateActionResult(badRequestResult);
            }
            
            // A supplied Id is refused with a message pointing to PUT, so POST only hands Id-less
            // DTOs to Create.
            if (assessmentTypeDto.Id.HasValue)
            {
                var badRequestResult = OperationResult.Error(
                    OperationStatus.Invalid,
                    new OperationError(nameof(assessmentTypeDto.Id), "Please do not provide an Id when saving a new assessment type. Use Put to update."));
                return GenerateActionResult(badRequestResult);
            }

            var result = assessmentTypeService.Create(assessmentTypeDto);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Takes the raw request body bytes through the RawHttpRequestBody binder rather than a
        /// JSON DTO.
        /// </summary>
        [HttpPost]
        [Route("import")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult Import([RawHttpRequestBody] byte[] file)
        {
            // An absent body is a bare 400 with no error detail.
            if (file == null)
            {
                return BadRequest();
            }

            try
            {
                // The MemoryStream is disposed once Import returns or throws.
                using (var st = new MemoryStream(file))
                {
                    assessmentTypeImportExport.Import(st, true);
                    return Ok();
                }    
            }
            catch (Exception e)
            {
                // Every exception from Import is logged and answered with a bare 400, so the cause
                // appears only in the log and never reaches the client.
                Log.Error("Unable to import the assessment type.", e);
                return BadRequest();
            }
        }
        
        /// <summary>
        /// Publish an assessment type draft
        /// </summary>
        /// <param name="assessmentTypePublishDto">Publish dto containing the assessment type id</param>
        [HttpPost]
        [Route("publish")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult Publish([FromBody] AssessmentTypePublishDto assessmentTypePublishDto)
        {
            // Unlike Put and Post, a missing body here gets a bare 400 with no OperationError.
            if (assessmentTypePublishDto == null)
            {
                return BadRequest();
            }

            // Only AssessmentTypeId is read from the body; all publish rules are applied by the
            // service.
            var result = assessmentTypeService.Publish(assessmentTypePublishDto.AssessmentTypeId);
            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Retire the published assessment type
        /// </summary>
        /// <param name="assessmentTypePublishDto">Dto containing the assessment type</param>
        [HttpPost]
        [Route("retire")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult Retire([FromBody] AssessmentTypePublishDto assessmentTypePublishDto)
        {
            if (assessmentTypePublishDto == null)
            {
                return BadRequest();
            }

            // Retire reuses AssessmentTypePublishDto and reads only its AssessmentTypeId.
            var result = assessmentTypeService.Retire(assessmentTypePublishDto.AssessmentTypeId);
            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Deletes an assessment type
        /// </summary>
        /// <param name="id">The ID of the assessment type to delete</param>
        [HttpDelete, Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult Delete(Guid id)
        {
            var result = assessmentTypeService.Delete(id);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Updates instant action order for an assessment type
        /// </summary>
        /// <param name="updateUpdateOrderDto">AssessmentTypeUpdateOrderDto</param>
        [HttpPost]
        [Route("order")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult UpdateOrder(AssessmentTypeUpdateOrderDto updateUpdateOrderDto)
        {
            // The body, null or not, goes straight to the service, so any request checks for this
            // action are made there.
            var result = assessmentTypeService.UpdateOrder(updateUpdateOrderDto);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Validates the report name template on an assessment type
        /// </summary>
        /// <param name="dto">AssessmentTypeReportNameTemplateDto</param>
        [HttpPost]
        [Route("validatereportnametemplate")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLibrary)]
        public IHttpActionResult ValidateReportNameTemplate([FromBody] AssessmentTypeReportNameTemplateDto dto)
        {
            // A missing DTO is reported as an Invalid result against
            // AssessmentTypeReportNameTemplateDto, the same shape Put and Post use.
            if (dto == null)
            {
                var badRequestResult = OperationResult.Error(
                    OperationStatus.Invalid,
                    new OperationError(nameof(AssessmentTypeReportNameTemplateDto), "An assessment type report name template DTO is required."));
                return GenerateActionResult(badRequestResult);
            }

            // Template validation goes to the condition service rather than
            // IAssessmentTypeService, and its result is returned as is.
            return GenerateActionResult(conditionService.ValidateReportNameTemplate(dto));
        }

        /// <summary>
        /// Shared by all instances; only Import writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentTypeController));
    }
}
