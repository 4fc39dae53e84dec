/*
 * Exposes the version 4.0 order endpoints under v{version}/order for reading, creating, linking
 * and unlinking assessments, changing status and deleting. Each action checks its input, hands the
 * work to the order service, and passes the returned operation result to GenerateActionResult, so
 * the response comes from that result rather than from the action itself. A missing body gets one
 * of two answers: a plain BadRequest for the filter, create and delete actions, or a
 * DomainValidationError naming the argument for the linking and status actions. Most actions
 * declare their rights as attributes, while the status update checks resource access itself
 * through the authorization service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using NodaTime;
using Silhouette.Api.Authorization;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Note;
using Silhouette.Api.Security.Authorization;
using Microsoft.Web.Http;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Order
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/order")]
    public class OrderController : GaltetecApiController
    {
        private readonly IOrderService orderService;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        /// <summary>
        /// Every dependency is required, so a null one fails construction with
        /// ArgumentNullException instead of failing later inside an action.
        /// </summary>
        public OrderController(IOrderService orderService, IAuthorizationService authorizationService, IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.orderService = orderService ?? throw new ArgumentNullException(nameof(orderService));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        [HttpGet]
        [Route("{id}")]
        [ResponseType(typeof(OrderDto))]
        public IHttpActionResult Get(Guid id)
        {
            // The order is looked up only by its Guid; this action has no rights attribute and no
            // check of its own, so the response rests entirely on the service result.
            IOperationResult<OrderDto> result = orderService.Get(id);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// FromUri with an empty name binds query keys straight onto OrderFilter properties, e.g.
        /// ?FilterType=Wound&amp;WoundId=&lt;guid&gt;, with no prefix. The filter type picks one of
        /// three lookups, and only the patient lookup is paged, which is why two response types are
        /// declared.
        /// </summary>
        [HttpGet]
        [Route]
        [ResponseType(typeof(PaginatedDatasetResponse<OrderDto>))]
        [ResponseType(typeof(OrderDto[]))]
        public IHttpActionResult Get([FromUri(Name = "")] OrderFilter filter)
        {
            // A null filter gets a plain BadRequest before any dispatch on the filter type.
            if(filter == null) { return BadRequest(); }

            switch(filter.FilterType)
            {
                case OrderFilterType.Patient:
                    // Each branch requires its own id; when it is missing the result is a
                    // DomainValidationError keyed by that property name, and the service is not
                    // called.
                    if (!filter.PatientId.HasValue)
                    {
                        OperationResult errorResult = OperationResult.Error(
                            OperationStatus.DomainValidationError,
                            new OperationError(nameof(filter.PatientId), "A Patient Id must be provided when requesting orders for a patient."));
                        return GenerateActionResult(errorResult);
                    }

                    // Status, sort field, direction, page number and page size are passed on as
                    // received; when they are left out of the query they arrive as null or as
                    // their enum and int defaults, e.g. PageNumber 0 and PageSize 0.
                    IOperationResult<PaginatedDatasetResponse<OrderDto>> patientOrderResult = orderService.GetByPatientPaged(
                        filter.PatientId.Value,
                        filter.Status,
                        filter.SortField,
                        filter.SortDirection,
                        filter.PageNumber,
                        filter.PageSize);

                    return GenerateActionResult(patientOrderResult);

                case OrderFilterType.Wound:
                    if (!filter.WoundId.HasValue)
                    {
                        OperationResult errorResult = OperationResult.Error(
                            OperationStatus.DomainValidationError,
                            new OperationError(nameof(filter.WoundId), "A Wound Id must be provided when requesting orders for a wound."));
                        return GenerateActionResult(errorResult);
                    }

                    // The wound and assessment lookups ignore Status, sorting and paging and
                    // return a plain array.
                    IOperationResult<OrderDto[]> woundOrderResult = orderService.GetByWound(filter.WoundId.Value);
                    return GenerateActionResult(woundOrderResult);

                case OrderFilterType.Assessment:
                    if (!filter.AssessmentId.HasValue)
                    {
                        OperationResult errorResult = OperationResult.Error(
                            OperationStatus.DomainValidationError,
                            new OperationError(nameof(filter.AssessmentId), "An Assessment Id must be provided when requesting orders for an assessment."));

                        return GenerateActionResult(errorResult);
                    }

                    IOperationResult<OrderDto[]> assessmentOrderResult = orderService.GetByAssessment(filter.AssessmentId.Value);
                    return GenerateActionResult(assessmentOrderResult);

                // Reached for any FilterType other than the three handled above, which includes an
                // unset one unless its default value is one of them.
                default:
                    OperationResult error = OperationResult.Error(OperationStatus.DomainValidationError,
                        new OperationError(nameof(filter), "A filter type must be provided."));
                    return GenerateActionResult(error);
            }
        }

        /// <summary>
        /// Creation requires the organization-level ComplexUserAccess right; a null body gets
        /// BadRequest, and any further validation happens in CreateOrder.
        /// </summary>
        [HttpPost]
        [Route]
        [AuthorizeSilhouetteRights(OrganizationRights.ComplexUserAccess)]
        [ResponseType(typeof(OrderDto))]
        public IHttpActionResult Post([FromBody] OrderDto order)
        {
            if (order == null)
            {
                return BadRequest();
            }

            IOperationResult<OrderDto> creationResult = orderService.CreateOrder(order);

            return GenerateActionResult(creationResult);
        }

        /// <summary>
        /// Requires Update rights plus access to the order named in the route; paging defaults to
        /// page 0 and the shared default page size, and this action does not check either value.
        /// </summary>
        [HttpGet]
        [Route("{id}/linkable-assessments")]
        [AuthorizeSilhouetteRights(OrderRights.Update)]
        [AuthorizeSilhouetteResource(ResourceType.Order)]
        [ResponseType(typeof(PaginatedDatasetResponse<AssessmentDto>))]
        public IHttpActionResult GetLinkableAssessments(Guid id, int page = 0, int pageSize = Constants.DefaultPageSize)
        {
            IOperationResult<PaginatedDatasetResponse<AssessmentDto>> result = orderService.GetLinkableAssessments(id, page, pageSize);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Links one assessment to many orders, the reverse of LinkAssessmentsToOrder; the ids come
        /// from the body, so no route-based resource attribute applies here.
        /// </summary>
        [HttpPut]
        [Route("link")]
        [AuthorizeSilhouetteRights(OrderRights.Update)]
        [ResponseType(typeof(void))]
        public IHttpActionResult LinkOrdersToAssessment([FromBody] OrderAssessmentLinkingDto linkingDto)
        {
            if (linkingDto == null)
            {
                OperationResult errorResult = OperationResult.Error(
                    OperationStatus.DomainValidationError,
                    new OperationError(nameof(linkingDto), "A linking instruction must be provided."));

                return GenerateActionResult(errorResult);
            }

            IOperationResult linkResult = orderService.LinkAssessmentToOrders(linkingDto.AssessmentId, linkingDto.OrderIds);

            return GenerateActionResult(linkResult);
        }

        /// <summary>
        /// Links many assessments to the single order in the route, and AuthorizeSilhouetteResource
        /// checks access to that order.
        /// </summary>
        [HttpPut]
        [Route("{id}/link-assessments")]
        [AuthorizeSilhouetteRights(OrderRights.Update)]
        [AuthorizeSilhouetteResource(ResourceType.Order)]
        [ResponseType(typeof(void))]
        public IHttpActionResult LinkAssessmentsToOrder(Guid id, [FromBody] AssessmentsToOrderLinkingDto linkingDto)
        {
            if (linkingDto == null)
            {
                OperationResult errorResult = OperationResult.Error(
                    OperationStatus.DomainValidationError,
                    new OperationError(nameof(linkingDto), "A linking instruction must be provided."));
                return GenerateActionResult(errorResult);
            }

            IOperationResult linkResult = orderService.LinkOrderToAssessments(id, linkingDto.AssessmentIds);
            return GenerateActionResult(linkResult);
        }

        /// <summary>
        /// Unlinking requires the separate Unlink right, not Update, and takes the same body shape
        /// as linking.
        /// </summary>
        [HttpPut]
        [Route("unlink")]
        [AuthorizeSilhouetteRights(OrderRights.Unlink)]
        [ResponseType(typeof(void))]
        public IHttpActionResult UnlinkOrdersFromAssessment([FromBody] OrderAssessmentLinkingDto unlinkingDto)
        {
            if (unlinkingDto == null)
            {
                OperationResult errorResult = OperationResult.Error(
                    OperationStatus.DomainValidationError,
                    new OperationError(nameof(unlinkingDto), "An unlinking instruction must be provided."));

                return GenerateActionResult(errorResult);
            }

            IOperationResult linkResult = orderService.UnlinkAssessmentFromOrders(unlinkingDto.AssessmentId, unlinkingDto.OrderIds);

            return GenerateActionResult(linkResult);
        }

        [HttpPut]
        [Route("status")]
        [ResponseType(typeof(void))]
        public IHttpActionResult UpdateOrderStatus([FromBody] UpdateOrderStatusDto request)
        {
            if (request == null)
            {
                OperationResult errorResult = OperationResult.Error(OperationStatus.DomainValidationError,
                    new OperationError(nameof(request), "An Update Order Status Dto must be provided."));

                return GenerateActionResult(errorResult);
            }

            // The order id is in the body rather than the route, so access is checked here by
            // hand; when it is denied the action returns HttpForbiddenError and never calls the
            // service.
            bool authorized = authorizationService.HasAccessToResource(ResourceType.Order, request.OrderId);

            if(!authorized)
            {
                return GenerateActionResult(OperationResult.Error(OperationStatus.HttpForbiddenError, new OperationError(nameof(request), Resources.HttpForbiddenErrorMessage)));
            }

            return GenerateActionResult(orderService.UpdateOrderStatus(request));
        }

        /// <summary>
        /// Deletion requires DeleteEditOrder rights and a body that carries the reason, which is
        /// passed to the service along with the route id; a null body gets BadRequest.
        /// </summary>
        [HttpDelete]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.DeleteEditOrder)]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> Delete(Guid id, [FromBody] DeleteOrderRequest request)
        {
            if (request == null)
            {
                return BadRequest();
            }

            IOperationResult result = await orderService.DeleteOrder(id, request.Reason);
            return GenerateActionResult(result);
        }
    }
}
