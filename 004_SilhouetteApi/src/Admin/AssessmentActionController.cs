/*
 * Web API endpoints under the v4.0 assessmentaction route to read, list, create, update, delete
 * and condition-validate assessment actions. Each endpoint checks its input, rights and licence,
 * then delegates to IAssessmentActionService or IAssessmentActionConditionService.
 * GenerateActionResult maps the returned OperationResult to an HTTP result. Rights come from
 * attributes on most endpoints, but Get by id and Put call IsAuthorized, which picks the required
 * right from the action id. Licensing ties Email output to PatientEmailAction and Report output to
 * M2Api, both when writing and when filtering the list.
 */
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Silhouette.Api.Admin
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/assessmentaction")]
    public class AssessmentActionController : GaltetecApiController
    {
        private readonly IAssessmentActionService assessmentActionService;
        private readonly IAssessmentActionConditionService assessmentActionConditionService;
        private readonly ILicenseService licenseService;
        private readonly IAuthorizationService authorizationService;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction.
        /// </summary>
        public AssessmentActionController(IAssessmentActionService assessmentActionService, IAssessmentActionConditionService assessmentActionConditionService, ILicenseService licenseService, IAuthorizationService authorizationService)
        {
            this.assessmentActionService = assessmentActionService ?? throw new ArgumentNullException(nameof(assessmentActionService));
            this.assessmentActionConditionService = assessmentActionConditionService ?? throw new ArgumentNullException(nameof(assessmentActionConditionService));
            this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
        }

        /// <summary>
        /// Get assessment action.
        /// </summary>
        /// <param name="id">The assessment action's Id.</param>
        [ResponseType(typeof(AssessmentActionDto))]
        [EnsureIsLicensedForAssessmentAction]
        [HttpGet]
        [Route("{id}")]
        public IHttpActionResult Get(Guid id)
        {
            // Rights are checked in code rather than by attribute because the required right
            // depends on which action id is requested.
            if (!IsAuthorized(id))
            {
                return GenerateActionResult(OperationResult<EmailTemplateDto>.Error(OperationStatus.Unauthorized));
            }

            var result = assessmentActionService.Get(id);

            return GenerateActionResult(result);
        }

        /// <summary>
        /// The patient and progress note action ids require CanManagePatientNotes; any other id
        /// requires CanEditAssessmentDefinition. For example, a user holding only
        /// CanEditAssessmentDefinition is refused ProgressNoteAssessmentActionId.
        /// </summary>
        private bool IsAuthorized(Guid assessmentActionId)
        {
            if (assessmentActionId == AssessmentAction.PatientAssessmentActionId
                || assessmentActionId == AssessmentAction.ProgressNoteAssessmentActionId)
            {
                return authorizationService.HasRights(OrganizationRights.CanManagePatientNotes);
            }

            return authorizationService.HasRights(OrganizationRights.CanEditAssessmentDefinition);
        }

        /// <summary>
        /// Gets the assessment actions for an assessment definition.
        /// </summary>
        /// <param name="assessmentTypeId">The assessment definition's Id.</param>
        /// <param name="page">The paging offset.</param>
        /// <param name="pageSize">The amount of assessment actions to be retrieved.</param>
        [ResponseType(typeof(IList<AssessmentActionDto>))]
        [AuthorizeSilhouetteRights(OrganizationRights.CanEditAssessmentDefinition)]
        [AuthorizeLicensedResource(LicensedFeature.M2Api, LicensedFeature.PatientEmailAction)]
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get(Guid assessmentTypeId, int page = 0, int pageSize = Constants.DefaultPageSize)
        {
            // page and pageSize are not passed to the service. The full list is fetched, filtered,
            // and then paged in memory.
            var result = assessmentActionService.GetByAssessmentType(
                assessmentTypeId
            );

            // Filter based on licensing.
            IEnumerable<AssessmentActionDto> resultList = result.Result ?? Enumerable.Empty<AssessmentActionDto>();
            // Without M2Api, Report actions are removed; without PatientEmailAction, Email actions
            // are also removed. The two filters stack, and a null Result is treated as an empty
            // list.
            if (!licenseService.HasLicensedFeature(LicensedFeature.M2Api))
            {
                resultList = resultList
                    .Where(action => action.OutputType != AssessmentActionOutputType.Report);
            }

            if (!licenseService.HasLicensedFeature(LicensedFeature.PatientEmailAction))
            {
                resultList = resultList
                    .Where(action => action.OutputType != AssessmentActionOutputType.Email);
            }

            // If something went wrong then return it.
            if (!result.Success)
            {
                // A failed result is returned unchanged, before the lazy filters run. On success,
                // the filtered sequence is counted for the total and paged by PagedOk, so totals
                // reflect licence filtering.
                return GenerateActionResult(result);
            }

            // If result was OK then paginate it.
            var resultData = this.PagedOk(resultList, page, pageSize, resultList.Count());

            return resultData;
        }

        /// <summary>
        /// Create a new assessment action.
        /// </summary>
        /// <param name="assessmentActionDto">An assessment action.</param>
        [ResponseType(typeof(AssessmentActionDto))]
        [AuthorizeSilhouetteRights(OrganizationRights.CanEditAssessmentDefinition)]
        [HttpPost]
        [Route("")]
        public async Task<IHttpActionResult> Post([FromBody] AssessmentActionDto assessmentActionDto)
        {
            // Checks run in order: a missing body gives BadRequest, an unlicensed output type
            // gives Forbidden, and a supplied Id gives BadRequest because new actions must not
            // carry one.
            if (assessmentActionDto == null)
            {
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentActionDto), "An assessment action must be provided."));

                return GenerateActionResult(error);
            }

            if (!VerifyLicenseForActionType(assessmentActionDto.OutputType))
            {
                var error = OperationResult.Error(OperationStatus.Forbidden, new OperationError(nameof(AssessmentActionDto.OutputType), Resources.HttpForbiddenErrorMessage));
                return GenerateActionResult(error);
            }

            if (assessmentActionDto.Id.HasValue)
            {
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentActionDto.Id),
                    "Please do not provide an Id when saving a new assessment action. Use Put to update."));

                return GenerateActionResult(error);
            }

            var result = await assessmentActionService.CreateAsync(assessmentActionDto);

            return GenerateActionResult(result);
        }

        /// <summary>
        /// This is the update endpoint. Its rights come from IsAuthorized on the route id, so
        /// patient and progress note actions need CanManagePatientNotes instead of
        /// CanEditAssessmentDefinition.
        /// </summary>
        [ResponseType(typeof(AssessmentActionDto))]
        [EnsureIsLicensedForAssessmentAction]
        [HttpPut]
        [Route("{id}")]
        public IHttpActionResult Put(Guid id, [FromBody]AssessmentActionDto assessmentActionDto)
        {
            if (!IsAuthorized(id))
            {
                return GenerateActionResult(OperationResult<EmailTemplateDto>.Error(OperationStatus.Unauthorized));
            }

            if (assessmentActionDto == null)
            {
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(assessmentActionDto), "An assessment action must be provided."));

                return GenerateActionResult(error);
            }
            if (!assessmentActionDto.Id.HasValue)
            {
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentActionDto.Id),
                    "An Id must be provided to update an assessment action."));
                
                return GenerateActionResult(error);
            }
            // The body Id must equal the route id that was authorized. For example, a PUT to
            // action A with Id B is rejected, so an action other than the checked one cannot be
            // updated.
            if (assessmentActionDto.Id.Value != id)
            {
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentActionDto.Id),
                    "Id in the DTO must match one in the URL."));

                return GenerateActionResult(error);
            }

            // The licence check applies to the output type in the body, and runs after the id
            // checks.
            if (!VerifyLicenseForActionType(assessmentActionDto.OutputType))
            {
                var error = OperationResult.Error(OperationStatus.Forbidden, new OperationError(nameof(AssessmentActionDto.OutputType), Resources.HttpForbiddenErrorMessage));

                return GenerateActionResult(error);
            }

            var result = assessmentActionService.Update(assessmentActionDto);

            return GenerateActionResult(result);
        }

        /// <summary>
        /// Delete an assessment action.
        /// </summary>
        /// <param name="id">The assessment action's Id.</param>
        [AuthorizeSilhouetteRights(OrganizationRights.CanEditAssessmentDefinition)]
        [EnsureIsLicensedForAssessmentAction]
        [HttpDelete]
        [Route("{id}")]
        public IHttpActionResult Delete(Guid id)
        {
            // Unlike Get and Put, Delete relies only on attributes, so it always requires
            // CanEditAssessmentDefinition, even for the patient and progress note ids.
            var result = assessmentActionService.Delete(id);

            return GenerateActionResult(result);
        }

        /// <summary>
        /// Validates an assessment email action condition.
        /// </summary>
        [AuthorizeSilhouetteRights(OrganizationRights.CanEditAssessmentDefinition)]
        [HttpPost]
        [Route("validatecondition")]
        public IHttpActionResult ValidateCondition([FromBody] AssessmentActionCondition condition)
        {
            // The condition service also handles null, but this check catches it first and returns
            // a different message.
            if (condition == null)
            {
                var error = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentActionDto), "An assessment action condition must be provided."));

                return GenerateActionResult(error);
            }

            var result = assessmentActionConditionService.ValidateCondition(condition);

            return GenerateActionResult(result);
        }

        /// <summary>
        /// Any output type other than Email or Report returns false, so Post and Put reject it with
        /// Forbidden.
        /// </summary>
        private bool VerifyLicenseForActionType(AssessmentActionOutputType type)
        {
            switch (type)
            {
                case AssessmentActionOutputType.Email:
                    {
                        return licenseService.HasLicensedFeature(LicensedFeature.PatientEmailAction);
                    }

                case AssessmentActionOutputType.Report:
                    {
                        return licenseService.HasLicensedFeature(LicensedFeature.M2Api);
                    }
            }

            return false;
        }
    }
}
