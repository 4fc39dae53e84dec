/*
 * Exposes the version 4.0 HTTP endpoints under the assessment route for reading single
 * assessments, counts, filtered lists, metadata and persistent values, and for updating, deleting,
 * moving, re-dating and signing assessments. Most actions forward to the assessment or metadata
 * service and turn the returned operation result into an HTTP response through the base
 * controller's GenerateActionResult. Access is enforced by the resource and rights attributes on
 * each action, except in the list action, which checks patient access itself. The list action
 * parses a lazily cached timeline filter, then checks access, then validates the query and builds
 * a cursor page request, and finally picks a service query by filter type.
 */
using Microsoft.Web.Http;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Authorization;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security;
using Silhouette.Api.Security.Authorization;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;
using System.Security;
using System.Net.Http;
using log4net;
using NodaTime.Extensions;

namespace Silhouette.Api.Assessment
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    /// <summary>
    /// Controller for generic operating with assessments
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/assessment")]
    public class AssessmentController : GaltetecApiController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AssessmentController));
        private readonly IAssessmentService assessmentService;
        private readonly IAssessmentMetadataService assessmentMetadataService;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IStaffUserRepository staffUserRepository;

        /// <summary>
        /// Constructs a new instance of <see cref="AssessmentController"/>.
        /// </summary>
        public AssessmentController(IAssessmentService assessmentService,
            IAssessmentMetadataService assessmentMetadataService,
            IAuthorizationService authorizationService,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IStaffUserRepository staffUserRepository)
        {
            // Null dependencies are rejected at construction, so the actions use these fields
            // without null checks.
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
            this.assessmentMetadataService = assessmentMetadataService ?? throw new ArgumentNullException(nameof(assessmentMetadataService));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
        }

        /// <summary>
        /// Returns 404 when the service finds no assessment, otherwise 200 with the DTO; Put also
        /// calls this after a successful save to return the stored state.
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        [ResponseType(typeof(Dtos.AssessmentDto))]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        public IHttpActionResult Get(Guid id)
        {
            var result = assessmentService.Get(id);
            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// The patient id is required and access to it is checked by the attribute, while the wound
        /// id only narrows the count. A failed service result is mapped as usual; on success the
        /// tuple is returned as an anonymous object with Item1 as the Insulcert count and Item2 as
        /// the SSP count.
        /// </summary>
        [HttpGet]
        [Route("count")]
        [AuthorizeSilhouetteResource(ResourceType.Patient, IsOptional = false, ResourceIdentifierParameter = "patientId")]
        public IHttpActionResult Get(Guid patientId, Guid? woundId = null)
        {
            var countOperationResult = assessmentService.GetAssessmentCount(patientId, woundId);
            if (!countOperationResult.Success)
            {
                return GenerateActionResult(countOperationResult);
            }

            return Ok(new
            {
                PatientId = patientId,
                WoundId = woundId,
                InsulcertAssessmentCount = countOperationResult.Result.Item1,
                SspAssessmentCount = countOperationResult.Result.Item2,
            });
        }

        /// <summary>
        /// Selects which service query the list action runs. All is 0, the default enum value, so a
        /// request that omits Filter is treated as All; any value not named here reaches the
        /// switch's default branch and returns 400.
        /// </summary>
        public enum AssessmentFilterType
        {
            All = 0,
            Wound = 1,
            Patient = 2,
            Order = 3
        }

        /// <summary>
        /// Query-string model for the list action, bound with an empty prefix so that its property
        /// names match query parameter names directly.
        /// </summary>
        public sealed class AssessmentListUriFilter
        {
            /// <summary>
            /// Holds the TimelineFilter after its first successful build, so later reads return the
            /// same instance without parsing again.
            /// </summary>
            private TimelineFilter timelineFilter;

            public Guid PatientId { get; set; }
            public Guid? WoundId { get; set; }
            public Guid? OrderId { get; set; }
            public AssessmentFilterType Filter { get; set; }
            public DateTime? FromDateTime { get; set; }
            public string Cursor { get; set; }
            public int? Limit { get; set; }
            public DateTimeOffset? StartDate { get; set; }
            public DateTimeOffset? EndDate { get; set; }
            public string AssessmentTypeIds { get; set; }
            
            /// <summary>
            /// The first read parses AssessmentTypeIds and can throw ArgumentException. The list
            /// action makes that first read inside a try block, so the reads that follow, including
            /// those in the validation helper, get the cached instance and do not throw.
            /// </summary>
            public TimelineFilter TimelineFilter =>
                timelineFilter ?? (timelineFilter = new TimelineFilter(StartDate, EndDate, ValidateAndParseAssessmentTypeIds(AssessmentTypeIds)));
            
            /// <summary>
            /// Null or empty input yields an empty list. Otherwise the text is split on commas and
            /// every piece must parse as a Guid, so a piece such as "abc", or an empty piece from
            /// "x,,y", throws ArgumentException with a message like "Invalid AssessmentTypeId:
            /// abc".
            /// </summary>
            private List<Guid> ValidateAndParseAssessmentTypeIds(string assessmentTypeIds)
            {
                if (string.IsNullOrEmpty(assessmentTypeIds))
                {
                    return new List<Guid>();
                }
                
                var assessmentTypeIdStrings = assessmentTypeIds.Split(',');
                return assessmentTypeIdStrings.Select(id => 
                    Guid.TryParse(id, out var guid) ? guid : throw new ArgumentException($"Invalid AssessmentTypeId: {id}")
                ).ToList();
            }
        }

        /// <summary>
        /// Lists a patient's assessments according to the query filter; responses are timed by the
        /// action filter attribute.
        /// </summary>
        [HttpGet]
        [Route("")]
        [ResponseType(typeof(Dtos.AssessmentDto[]))]
        [TimedRequestActionFilter]
        public IHttpActionResult Get([FromUri(Name = "")]AssessmentListUriFilter uriFilter)
        {
            if (uriFilter == null)
            {
                return BadRequest();
            }
            
            TimelineFilter timelineFilter;
            try
            {
                // Reading the property here triggers the parse of assessment type ids, and a
                // malformed list becomes a 400 carrying the exception message.
                timelineFilter = uriFilter.TimelineFilter;
            }
            catch (ArgumentException ex)
            {
                return BadRequest(ex.Message);
            }

            // Patient access is checked directly against the id from the query model and answered
            // with 403 and the resource error message. This check runs after the timeline parse
            // and before the remaining validation.
            if (!authorizationService.HasAccessToResource(ResourceType.Patient, uriFilter.PatientId))
            {
                return new ResponseMessageResult(Request.CreateErrorResponse(HttpStatusCode.Forbidden, Resources.HttpForbiddenErrorMessage));
            }

            // A non-null result is a 400 that is returned as is; null means the request is valid
            // and cursorPagedRequest is set for the paged filter types.
            IHttpActionResult errorResult = ValidateAndGetCursorPagedRequest(uriFilter, out var cursorPagedRequest);
            if (errorResult != null)
            {
                return errorResult;
            }

            switch (uriFilter.Filter)
            {
                // All and Patient call the same service method and differ only in the boolean
                // argument.
                case AssessmentFilterType.All:
                    return GenerateActionResult(assessmentService.GetByPatient(uriFilter.PatientId, cursorPagedRequest, true, uriFilter.TimelineFilter));

                case AssessmentFilterType.Patient:
                    return GenerateActionResult(assessmentService.GetByPatient(uriFilter.PatientId, cursorPagedRequest, false, uriFilter.TimelineFilter));

                case AssessmentFilterType.Wound:
                    // With a wound id, the query is paged and filtered by wound. Without one, all
                    // wound assessments of the patient are fetched from FromDateTime, which is
                    // converted to UTC and then to a NodaTime Instant; the cursor, limit and
                    // timeline filter are not used on that path.
                    if (uriFilter.WoundId != null)
                    {
                        return GenerateActionResult(assessmentService.GetByWound(uriFilter.WoundId.Value, cursorPagedRequest, uriFilter.TimelineFilter));
                    }

                    return GenerateActionResult(
                        assessmentService.GetWoundAssessmentsByPatient(
                            uriFilter.PatientId, 
                            uriFilter.FromDateTime?.ToUniversalTime().ToInstant()));

                case AssessmentFilterType.Order:
                    // OrderId cannot be null here, because the validation helper already returned
                    // 400 for an Order filter without one. Order queries are not paged.
                    return GenerateActionResult(assessmentService.GetByOrder(uriFilter.OrderId.Value));

                default:
                    return BadRequest("A filter type must be provided.");
            }
        }

        /// <summary>
        /// Runs its checks in order and returns the first failure as a 400. The out parameter stays
        /// null unless the filter is All, Patient or Wound, which are the only types that use
        /// paging.
        /// </summary>
        private IHttpActionResult ValidateAndGetCursorPagedRequest(
            AssessmentListUriFilter uriFilter, 
            out CursorPagedRequest<AssessmentCursor> cursorPagedRequest)
        {
            cursorPagedRequest = null;

            if (uriFilter.PatientId == Guid.Empty)
            {
                return BadRequest("A PatientId must be provided.");
            }

            if (uriFilter.Filter == AssessmentFilterType.Order && uriFilter.OrderId == null)
            {
                return BadRequest("An Order Id must be provided when requesting assessments for an order.");
            }

            // Equal start and end dates pass; only a start strictly later than the end is
            // rejected. A check is made only when both dates are present.
            if (uriFilter.TimelineFilter.StartDate != null &&
                uriFilter.TimelineFilter.EndDate != null &&
                uriFilter.TimelineFilter.StartDate > uriFilter.TimelineFilter.EndDate)
            {
                return BadRequest("Start date must be before or equal to end date.");
            }

            if (uriFilter.Filter == AssessmentFilterType.All || uriFilter.Filter == AssessmentFilterType.Patient || uriFilter.Filter == AssessmentFilterType.Wound)
            {
                AssessmentCursor cursor = null;
                // A missing or empty cursor means the first page, while a non-empty cursor must
                // decode or the request fails.
                if (!string.IsNullOrEmpty(uriFilter.Cursor) && !AssessmentCursor.TryDecode(uriFilter.Cursor, out cursor))
                {
                    return BadRequest("Invalid cursor format.");
                }

                // When Limit is absent, the default constant is used; a supplied value is passed
                // through without any bound applied here.
                int limit = uriFilter.Limit ?? Constants.AssessmentDefaultLimit;
                cursorPagedRequest = new CursorPagedRequest<AssessmentCursor>(cursor, limit);
            }

            return null;
        }

        /// <summary>
        /// Updates an existing assessment by replacing it with a complete copy of the current model.
        /// </summary>
        [HttpPut]
        [Route("{id}")]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(AssessmentRights.Update)]
        public IHttpActionResult Put(Guid id, [FromBody]Dtos.AssessmentDto assessment)
        {
            // The body must carry its own Id; a missing one is reported as a model-state error on
            // the Id property.
            if (!assessment.Id.HasValue)
            {
                ModelState.AddModelError(nameof(Dtos.AssessmentDto.Id), "An Id must be provided to update an assessment");

                return BadRequest(ModelState);
            }

            // The assessment type must load from the id in the body before anything is saved.
            AssessmentType currentAssessmentType =
                    AssessmentType.Load(assessment.AssessmentTypeId);
            if (currentAssessmentType == null)
            {
                return BadRequest("No assessment type.");
            }

            IOperationResult<Series> result = assessmentService.SaveAssessment(assessment);
            if (result.Success)
            {
                // After a successful save the response is re-read through Get with the route id,
                // so it is 200 with the stored DTO or 404 if no assessment is found.
                return Get(id);
            }

            return GenerateActionResult(result);
        }

        [HttpDelete]
        [Route("{id}")]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(AssessmentRights.DeleteAssessment)]
        public async Task<IHttpActionResult> Delete(Guid id, [FromBody] DeleteAssessmentRequest request)
        {
            // The request body is optional, and without one a null reason is passed to the
            // service.
            var result = await assessmentService.DeleteAssessment(id, request?.Reason);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Moves an assessment from one order to another.
        /// </summary>
        [HttpPut]
        [Route("{id:Guid}/move")]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(OrganizationRights.AdministerDatasets)]
        public async Task<IHttpActionResult> MoveAssessment(Guid id, [FromBody] MoveAssessmentDto assessmentMove)
        {
            if (assessmentMove == null)
            {
                // Use a basic OperationResult of Error, as we don't have a result of the correct actual type.
                var validationError = new OperationError(
                    nameof(assessmentMove),
                    $"An assessment move action must be provided.");
                // A missing body is reported through the same validation-failed path that service
                // errors use.
                return GenerateActionResult(OperationResult.Error(OperationStatus.ValidationFailed, validationError));
            }

            var result = await assessmentService.MoveAssessment(id, assessmentMove);

            // The runtime type check lets the typed GenerateActionResult overload handle results
            // that carry an AssessmentDto; any other result uses the untyped overload.
            if (result is IOperationResult<AssessmentDto>)
            {
                return GenerateActionResult((IOperationResult<AssessmentDto>)result);
            }

            return GenerateActionResult(result);
        }
        
        /// <summary>
        /// Changes an assessment's date. A missing body is answered the same way as in
        /// MoveAssessment, and everything else is left to the service result.
        /// </summary>
        [HttpPut]
        [Route("{id:Guid}/changedate")]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(OrganizationRights.AdministerDatasets)]
        public async Task<IHttpActionResult> ChangeDate(Guid id, [FromBody] DateChangeDto dateChange)
        {
            if (dateChange == null)
            {
                var validationError = new OperationError(
                    nameof(dateChange),
                    $"An assessment date change action must be provided.");
                return GenerateActionResult(OperationResult.Error(OperationStatus.ValidationFailed, validationError));
            }

            var result = await assessmentService.ChangeAssessmentDate(id, dateChange);

            return GenerateActionResult(result);
        }

        [HttpGet]
        [Route("{id:Guid}/metadata")]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [ResponseType(typeof(AssessmentMetadataDto))]
        public IHttpActionResult GetMetadata(Guid id)
        {
            // Metadata lookups, including not-found cases, are mapped from the service's operation
            // result.
            var result = assessmentMetadataService.GetMetadata(id);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Query model for persistent values: the type id and definition version together form an
        /// AssessmentTypeVersionId, and the patient and wound ids are optional filters.
        /// </summary>
        public sealed class PersistentNotesFilter
        {
            public Guid AssessmentTypeId { get; set; }
            public int DefinitionVersion { get; set; }
            public Guid? PatientId { get; set; }
            public Guid? WoundId { get; set; }
        }

        [HttpGet]
        [Route("persistentvalues")]
        [AuthorizeSilhouetteResource(ResourceType.Patient, IsOptional = true, ResourceIdentifierParameter = "patientId")]
        [AuthorizeSilhouetteResource(ResourceType.Wound, IsOptional = true, ResourceIdentifierParameter = "woundId")]
        [ResponseType(typeof(IList<PersistentNoteSetDto>))]
        public IHttpActionResult GetPersistentNotes([FromUri(Name = "")]PersistentNotesFilter uriFilter)
        {
            // At least one of the two ids is required. When both are given, both are passed to the
            // service, and each is access-checked by its own optional attribute.
            if (!uriFilter.WoundId.HasValue && !uriFilter.PatientId.HasValue)
            {
                var error = new OperationError(
                    nameof(uriFilter),
                    $"Either a patient or a wound Id must be provided.");
                return GenerateActionResult(OperationResult.Error(OperationStatus.ValidationFailed, error));
            }
            AssessmentTypeVersionId assessmentTypeVersionId = new AssessmentTypeVersionId(uriFilter.AssessmentTypeId, uriFilter.DefinitionVersion);

            var result = assessmentService.GetPersistentNotes(assessmentTypeVersionId, uriFilter.PatientId, uriFilter.WoundId);

            return GenerateActionResult(result);
        }

        private static bool ClientHasRightsToAssessmentTypes(string clientId, AssessmentType.ApplicationRights applicationRights)
        {
            var all = Api.AssessmentType.AssessmentTypeApplicationRightsHelper.GetByClientId(clientId);
            AssessmentType.ApplicationRights accessibleAssessmentTypes = all;

            return (applicationRights | accessibleAssessmentTypes) == applicationRights;
        }
        
        /// <summary>
        /// Signs an assessment
        /// </summary>
        /// <param name="id"><see cref="Guid"/> of the assessment to sign.</param>
        /// <param name="dto">Signing assessment request.</param>
        /// <returns><see cref="IHttpActionResult"/> of the signing assessment operation.</returns>
        [HttpPost]
        [Route("{id:Guid}/sign")]
        [AuthorizeSilhouetteResource(ResourceType.Assessment)]
        [AuthorizeSilhouetteRights(AssessmentRights.Sign)]
        public async Task<IHttpActionResult> Post([FromUri]Guid id, [FromBody]SignAssessmentDto dto)
        {
            // A missing body gives a null password in the request, and the service decides the
            // outcome.
            var result = await assessmentService.SignAssessment(new SignAssessmentRequest { AssessmentId = id, Password = dto?.Password });
            return GenerateActionResult(result);
        }
    }
}
