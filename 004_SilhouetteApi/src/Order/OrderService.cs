/*
 * Carries out order operations: deleting an order under an audit scope, searching orders with
 * attribute filters and paging, listing assessments linkable to an order, linking and unlinking
 * assessments and orders, and syncing order note attributes. The link methods validate ids and
 * object status first. They then check every target (completed order, expected assessment type,
 * existing link, same patient) before writing anything, so a rejected request writes nothing.
 * Deletes, links and unlinks write inside a read-committed DatabaseTransaction that is committed
 * only after all rows are written. SaveOrderNotes opens no transaction of its own.
 */
using log4net;
using Silhouette.Api.Assessment;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Authorization;
using Silhouette.Api.Note;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Silhouette.Api.Order
{
    public partial class OrderService : IOrderService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OrderService));

        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly INotesValidator notesValidator;
        private readonly IOrderRepository orderRepository;
        private readonly IEncounterRepository encounterRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAssessmentMapper assessmentMapper;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IAuditService auditService;
        private readonly IPatientRepository patientRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IOrderMapper orderMapper;

        /// <summary>
        /// Every dependency is required. A null argument throws ArgumentNullException naming that
        /// parameter, so a missing registration fails here rather than on first use.
        /// </summary>
        public OrderService(
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            INotesValidator notesValidator,
            IOrderRepository orderRepository,
            IEncounterRepository encounterRepository,
            IAssessmentRepository assessmentRepository,
            IPatientRepository patientRepository,
            IWoundRepository woundRepository,
            IOrderMapper orderMapper,
            IAssessmentMapper assessmentMapper,
            IAuthorizationService authorizationService, 
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IAuditService auditService)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.notesValidator = notesValidator ?? throw new ArgumentNullException(nameof(notesValidator));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.assessmentMapper = assessmentMapper ?? throw new ArgumentNullException(nameof(assessmentMapper));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            this.orderMapper = orderMapper ?? throw new ArgumentNullException(nameof(orderMapper));
        }

        /// <summary>
        /// Deletes the order, its encounters' links and its assessment links inside one
        /// read-committed transaction, under the delete's audit action, which carries the
        /// caller's reason.
        /// </summary>
        public async Task<IOperationResult> DeleteOrder(Guid orderId, string reason)
        {
            var order = orderRepository.Get(orderId, true);
            // A missing order returns NotFound before any transaction or audit scope is opened.
            if (order == null)
            {
                return OperationResult.Error(OperationStatus.NotFound);
            }

            // The encounter may be absent. The audit unit is then null and the delete still goes
            // ahead.
            var encounter = encounterRepository.Get(order.EncounterId);

            // The audit scope is opened inside the transaction, so it is disposed first when the
            // block exits, and the transaction after it.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            using (auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = AuditAction.DataCorrectionDeleteOrder,
                ObjectId = orderId,
                Reason = reason,
                AuditActionUnit = encounter == null ? null : AuditActionUnit.ForPatient(encounter.PatientId)
            }))
            {
                // AuditContext.Current is read inside the scope opened above, so the log action id
                // passed here belongs to this delete's audit action.
                await orderRepository.DeleteOrder(orderId, AuditContext.Current.AuditAction.AuditLogActionId);

                // If DeleteOrder throws, this line is never reached and the using block disposes
                // the transaction without a commit.
                transaction.Commit();
            }

            return OperationResult.Ok();
        }


        public IOperationResult<PaginatedDatasetResponse<OrderSearchResultDto>> Search(string searchText, FilterValue[] filters, Guid? sortField, SortDirection sortDirection, int pageNumber, int pageSize, SilhouetteUserInfo user)
        {
            // A null user throws, whereas a bad filter is reported through an InvalidParameter
            // result.
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var sortExpression = new OrderSortExpression()
            {
                Direction = sortDirection,
                AttributeTypeId = sortField
            };

            // The response below uses the page number and fetch size returned here, not the raw
            // arguments.
            var fetchOffset = PaginationHelper.GetFetchOffSet(pageNumber, pageSize);

            var searchFilters = new List<SearchFilter>();

            // filters must not be null, because the loop iterates it directly.
            foreach (var filter in filters)
            {
                // Guid.Empty means no key has been resolved yet. ValueTo's type is only loaded
                // when ValueFrom is absent, so when both are present the key always comes from
                // ValueFrom's type, even if ValueTo names another type.
                var attributeTypeKey = Guid.Empty;
                string valueFrom = string.Empty;
                string valueTo = string.Empty;

                if (filter.ValueFrom != null)
                {
                    var filterAttributeType = AttributeType.Load(filter.ValueFrom.AttributeTypeId);
                    if (filterAttributeType == null)
                    {
                        return OperationResult<PaginatedDatasetResponse<OrderSearchResultDto>>.Error(OperationStatus.InvalidParameter, "Filter ValueFrom AttributeTypeId was not valid");
                    }
                    valueFrom = filter.ValueFrom.Value.DatabaseValue;
                    attributeTypeKey = filterAttributeType.AttributeTypeKey;
                }
                if (filter.ValueTo != null)
                {
                    valueTo = filter.ValueTo.Value.DatabaseValue;
                    if (attributeTypeKey == Guid.Empty)
                    {
                        var filterAttributeType = AttributeType.Load(filter.ValueTo.AttributeTypeId);
                        if (filterAttributeType == null)
                        {
                            return OperationResult<PaginatedDatasetResponse<OrderSearchResultDto>>.Error(OperationStatus.InvalidParameter, "Filter ValueTo AttributeTypeId was not valid");
                        }
                        attributeTypeKey = filterAttributeType.AttributeTypeKey;
                    }
                }

                // A filter whose two values are both empty is dropped, even though its type was
                // validated. For example, a ValueFrom whose DatabaseValue is empty and no ValueTo
                // adds nothing.
                if (!string.IsNullOrEmpty(valueFrom) || !string.IsNullOrEmpty(valueTo))
                {
                    searchFilters.Add(new SearchFilter
                    {
                        AttributeTypeKey = attributeTypeKey,
                        ValueFrom = valueFrom,
                        ValueTo = valueTo
                    });
                }
            }

            // Offset and fetch come from the pagination helper. The user is passed on so the
            // repository can scope results to that user.
            var orders = orderRepository.Search(searchText,
                searchFilters,
                fetchOffset.Offset,
                fetchOffset.Fetch,
                sortExpression,
                user);

            // Only the current page is mapped. TotalCount is taken from the repository result as
            // it stands.
            var orderDtos = orderMapper.SearchResultToDto(orders.Dataset);

            var response = new PaginatedDatasetResponse<OrderSearchResultDto>(
                orderDtos,
                fetchOffset.PageNumber,
                fetchOffset.Fetch,
                orders.TotalCount);

            return OperationResult<PaginatedDatasetResponse<OrderSearchResultDto>>.Ok(response);
        }

        /// <summary>
        /// orderId is not validated here, unlike the link methods. An unknown id simply yields
        /// whatever the repository returns for it.
        /// </summary>
        public IOperationResult<PaginatedDatasetResponse<AssessmentDto>> GetLinkableAssessments(Guid orderId, int pageNumber, int pageSize)
        {
            var fetchOffset = PaginationHelper.GetFetchOffSet(pageNumber, pageSize);

            var assessments = assessmentRepository.GetLinkableToOrder(orderId, fetchOffset.Offset, fetchOffset.Fetch);

            var dtos = assessments.Dataset.Select(assessmentMapper.ToDto).ToList();

            var response = new PaginatedDatasetResponse<AssessmentDto>(
                dtos,
                fetchOffset.PageNumber,
                fetchOffset.Fetch,
                assessments.TotalCount);

            return OperationResult<PaginatedDatasetResponse<AssessmentDto>>.Ok(response);
        }

        public IOperationResult LinkAssessmentToOrders(Guid assessmentId, IList<Guid> orderIds)
        {
            // A failed validation result is returned unchanged.
            var linkValidationResult = ValidateAssessmentToOrdersLinkData(assessmentId, orderIds);
            if (!linkValidationResult.Success)
            {
                return linkValidationResult;
            }

            // Loaded once and shared by every per-order check and by the save at the end.
            var assessment = assessmentRepository.Get(assessmentId);

            // Fetched once, so the duplicate check in the loop compares in memory instead of
            // querying per order.
            var linkedOrders = orderRepository.GetByAssessment(assessmentId);

            // Every order is checked before anything is written, and the first failing order
            // returns its error. For example, with three ids where the second is completed, no
            // link is created at all.
            foreach (var orderId in orderIds)
            {
                var order = orderRepository.Get(orderId);
                if (order.Status == OrderStatus.Completed)
                {
                    return OperationResult.Error(OperationStatus.InvalidParameter, new OperationError(nameof(orderIds), $"Order {order.OrderId} has been marked completed."));
                }

                // Only orders with an expected type are checked. The type version is loaded per
                // order, and a missing version gives null, which never equals a set expected id,
                // so that order is rejected.
                if (order.ExpectedAssessmentTypeId.HasValue)
                {
                    var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessment.AssessmentTypeVersionId);
                    if (order.ExpectedAssessmentTypeId != assessmentTypeVersion?.AssessmentTypeId)
                    {
                        return OperationResult.Error(OperationStatus.InvalidParameter, new OperationError(nameof(orderIds), $"Order {order.OrderId} expects a different assessment type than the current assessment. Please refresh."));
                    }
                }

                // The match is on Id, while the message shows the order's OrderId.
                var linkedOrder = linkedOrders.FirstOrDefault((linkedOrder) => linkedOrder.Id == orderId);
                if (linkedOrder != null)
                {
                    var error = new OperationError(nameof(orderIds), $"Order {linkedOrder.OrderId} is already linked to this assessment. Please refresh.");
                    return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                }

                var encounter = encounterRepository.Get(order.EncounterId);
                // Both the assessment and the order's encounter must carry the same patient id.
                if (assessment.PatientId != encounter.PatientId)
                {
                    var error = new OperationError("patients", $"Order {order.OrderId} does not belong to the same patient as the assessment. Please refresh.");
                    return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                }
            }

            // All links and the assessment save share one transaction, so they commit together or
            // not at all.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                foreach (var orderId in orderIds)
                {
                    orderRepository.LinkAssessment(orderId, assessmentId, assessment.PatientId);
                }

                // When the assessment has a wound that still loads, the wound's anatomy is copied
                // onto the assessment. If the wound is missing, LastSavedAnatomyId keeps its
                // earlier value.
                if (assessment.HasWound)
                {
                    var wound = woundRepository.Get(assessment.WoundFk);
                    if (wound != null)
                    {
                        assessment.LastSavedAnatomyId = wound.Row.anatomyFk;
                    }
                }

                // Save is called on every successful link, with or without a wound, and before
                // Commit, so it belongs to the same transaction.
                assessment.Save(true);

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Links one order to many assessments. The completed check runs once for the single order,
        /// and checks go in this order: duplicate link, same patient, expected type. Unlike the
        /// reverse method, no assessment is saved afterwards.
        /// </summary>
        public IOperationResult LinkOrderToAssessments(Guid orderId, IList<Guid> assessmentIds)
        {
            var linkValidationResult = ValidateOrderToAssessmentsLinkData(orderId, assessmentIds);
            if (!linkValidationResult.Success)
            {
                return linkValidationResult;
            }

            var order = orderRepository.Get(orderId);
            if (order.Status == OrderStatus.Completed)
            {
                return OperationResult.Error(OperationStatus.InvalidParameter, new OperationError(nameof(orderId), $"Order {order.OrderId} has been marked completed."));
            }

            // The encounter's patient is the reference for every assessment and is written with
            // each link.
            var encounter = encounterRepository.Get(order.EncounterId);
            var linkedAssessments = assessmentRepository.GetByOrder(orderId);

            foreach (var assessmentId in assessmentIds)
            {
                // The existing links are fetched once before the loop, and each assessment id is
                // matched against them by Id.
                var linkedAssessment = linkedAssessments.FirstOrDefault((linkedAssessment) => linkedAssessment.Id == assessmentId);
                if (linkedAssessment != null)
                {
                    var error = new OperationError(nameof(assessmentIds), $"Order {order.OrderId} is already linked to this assessment. Please refresh.");
                    return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                }

                var assessment = assessmentRepository.Get(assessmentId);
                // The patient check runs before the type check here, so an assessment that fails
                // both reports the patient error.
                if (assessment.PatientId != encounter.PatientId)
                {
                    var error = new OperationError("patients", $"Order {order.OrderId} does not belong to the same patient as the assessment. Please refresh.");
                    return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                }

                if (order.ExpectedAssessmentTypeId.HasValue)
                {
                    var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessment.AssessmentTypeVersionId);
                    if (order.ExpectedAssessmentTypeId != assessmentTypeVersion?.AssessmentTypeId)
                    {
                        return OperationResult.Error(OperationStatus.InvalidParameter, new OperationError(nameof(assessmentIds), $"Order {order.OrderId} expects a different assessment type than one of the selected assessment. Please refresh."));
                    }
                }
            }

            // Links are only written after every assessment has passed, and they commit together.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                foreach (var assessmentId in assessmentIds)
                {
                    orderRepository.LinkAssessment(orderId, assessmentId, encounter.PatientId);
                }

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Uses the same validation as linking, then removes each link in one transaction. It does
        /// not check whether a link exists or whether an order is completed.
        /// </summary>
        public IOperationResult UnlinkAssessmentFromOrders(Guid assessmentId, IList<Guid> orderIds)
        {
            var linkValidationResult = ValidateAssessmentToOrdersLinkData(assessmentId, orderIds);
            if (!linkValidationResult.Success)
            {
                return linkValidationResult;
            }

            // The assessment's patient id is passed with every unlink.
            var assessment = assessmentRepository.Get(assessmentId, true);

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                foreach (var orderId in orderIds)
                {
                    orderRepository.UnlinkAssessment(orderId, assessmentId, assessment.PatientId);
                }

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Checks run in this order: non-empty list, non-empty order id, order status, then each
        /// assessment's status. The first failure returns, so an empty list is reported even when
        /// the order id is also empty.
        /// </summary>
        IOperationResult ValidateOrderToAssessmentsLinkData(Guid orderId, IList<Guid> assessmentIds)
        {
            if (assessmentIds.Count == 0)
            {
                var error = new OperationError(nameof(assessmentIds), "At least one assessment must be provided.");
                return OperationResult.Error(OperationStatus.InvalidParameter, error);
            }

            if (orderId == Guid.Empty)
            {
                var error = new OperationError(nameof(orderId), "An order Id must be provided.");
                return OperationResult.Error(OperationStatus.InvalidParameter, error);
            }

            var orderStatus = orderRepository.GetObjectStatus(orderId);
            // Only NotFound and Deleted are rejected. Any other status falls through as valid.
            switch (orderStatus)
            {
                case DomainObjectStatus.NotFound:
                    {
                        var error = new OperationError(nameof(orderId), "No order matches the provided Id.");
                        // A missing object maps to DataNotFound, while a deleted one maps to
                        // UnprocessableEntity.
                        return OperationResult.Error(OperationStatus.DataNotFound, error);
                    }
                case DomainObjectStatus.Deleted:
                    {
                        var error = new OperationError(nameof(orderId), "Order has been deleted.");
                        return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                    }
            }

            // Every id is checked, duplicates included, and the first missing or deleted
            // assessment ends validation.
            foreach (var assessmentId in assessmentIds)
            {
                var assessmentStatus = assessmentRepository.GetObjectStatus(assessmentId);
                switch (assessmentStatus)
                {
                    case DomainObjectStatus.NotFound:
                        {
                            var error = new OperationError(nameof(assessmentIds), "No assessment matches the provided Id.");
                            return OperationResult.Error(OperationStatus.DataNotFound, error);
                        }
                    case DomainObjectStatus.Deleted:
                        {
                            var error = new OperationError(nameof(assessmentIds), "Assessment has been deleted.");
                            return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                        }
                }
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Syncs stored order attributes with the given notes. A set note with no stored row is
        /// inserted, a set note whose trimmed value differs is updated, and a cleared note with a
        /// stored row is deleted. Each note is written as it is processed, so a failure midway
        /// leaves earlier notes written.
        /// </summary>
        public void SaveOrderNotes(Guid orderId, NoteDto[] orderNotes, Guid assessmentTypeVersionId)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);
            var orderAttributes = orderRepository.GetAttributes(orderId);

            foreach (var note in orderNotes)
            {
                // A note whose type is not part of this assessment type version is skipped and
                // logged at debug level.
                if (!assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType))
                {
                    Log.Debug($"Order attribute type Id '{note.AttributeTypeId}' is unknown or the note field has been deleted. The note will be ignored.");
                    continue;
                }

                // The value is trimmed before it is compared and stored. For example, an incoming
                // " abc " against a stored "abc" counts as unchanged and writes nothing.
                var newNoteValue = note.Value.DatabaseValue.Trim();
                // Whether a note counts as set comes from HasValue, not from the trimmed text.
                var isValueSet = note.Value.HasValue;

                // Only the first stored attribute of this type is considered, so any further rows
                // of the same type are never updated or deleted here.
                var existingAttribute = orderAttributes.FirstOrDefault(attribute => attribute.attributeTypeFk == note.AttributeTypeId);

                // At most one flag can be true. A note that is unset and has no stored row sets
                // none of them and writes nothing.
                var shouldInsertNote = existingAttribute == null && isValueSet;
                var shouldUpdateNote = existingAttribute != null && isValueSet && existingAttribute.value != newNoteValue;
                var shouldDeleteNote = existingAttribute != null && !isValueSet;

                if (shouldInsertNote)
                {
                    orderRepository.CreateAttribute(orderId, attributeType.Id, newNoteValue);
                }
                else if (shouldUpdateNote)
                {
                    orderRepository.UpdateAttribute(existingAttribute.Id, newNoteValue);
                }
                else if (shouldDeleteNote)
                {
                    orderRepository.DeleteAttribute(existingAttribute.Id);
                }
            }
        }
    }
}
