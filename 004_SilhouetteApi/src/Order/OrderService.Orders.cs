using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Silhouette.Api.Order
{
    /// <summary>
    /// Order reads, creation and status changes.
    /// </summary>
    public partial class OrderService
    {
        public IOperationResult<OrderDto> Get(Guid id)
        {
            var order = orderRepository.Get(id);
            if (order == null)
            {
                return OperationResult<OrderDto>.Error(OperationStatus.NotFound);
            }

            return OperationResult<OrderDto>.Ok(orderMapper.ToDto(order));
        }

        public IOperationResult<PaginatedDatasetResponse<OrderDto>> GetByPatientPaged(Guid patientId, OrderStatus? status, OrderSortField sortField, SortDirection sortDirection, int pageNumber, int pageSize)
        {
            var sortExpression = new OrderSortExpression
            {
                Field = sortField,
                Direction = sortDirection
            };

            var fetchOffset = PaginationHelper.GetFetchOffSet(pageNumber, pageSize);

            var orders = orderRepository.GetByPatient(patientId, status, fetchOffset.Offset, fetchOffset.Fetch, sortExpression);

            var dtos = orders.Dataset.Select(order => orderMapper.ToDto(order)).ToList();

            var response = new PaginatedDatasetResponse<OrderDto>(
                dtos,
                fetchOffset.PageNumber,
                fetchOffset.Fetch,
                orders.TotalCount);

            return OperationResult<PaginatedDatasetResponse<OrderDto>>.Ok(response);
        }

        public IOperationResult<OrderDto[]> GetByWound(Guid woundId)
        {
            var orders = orderRepository.GetByWound(woundId);

            return OperationResult<OrderDto[]>.Ok(orders.Select(order => orderMapper.ToDto(order)).ToArray());
        }

        public IOperationResult<OrderDto[]> GetByAssessment(Guid assessmentId)
        {
            var orders = orderRepository.GetByAssessment(assessmentId);

            return OperationResult<OrderDto[]>.Ok(orders.Select(order => orderMapper.ToDto(order)).ToArray());
        }

        /// <summary>
        /// The notes are checked against the order definition of the version the DTO names; the
        /// order and its notes are written in one transaction.
        /// </summary>
        public IOperationResult<OrderDto> CreateOrder(OrderDto order)
        {
            var assessmentTypeVersionId = new AssessmentTypeVersionId(DataAccessConstants.OrderAssessmentTypeId, order.DefinitionVersion);
            var (exists, assessmentTypeData) = assessmentTypeDataLoader.TryGet(assessmentTypeVersionId);
            if (!exists)
            {
                return OperationResult<OrderDto>.Error(OperationStatus.BadRequest, $"Unable to load the order definition: {assessmentTypeVersionId}");
            }

            var encounter = encounterRepository.Get(order.EncounterId);
            if (encounter == null)
            {
                return OperationResult<OrderDto>.Error(OperationStatus.BadRequest, new OperationError(nameof(order.EncounterId), "No encounter matches the provided Id."));
            }

            try
            {
                notesValidator.Validate(order.Notes, assessmentTypeData.Sets);
            }
            catch (ValidationException e)
            {
                return OperationResult<OrderDto>.Error(OperationStatus.BadRequest, e.Message);
            }

            DataAccess.Domain.Order created;
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                created = orderRepository.Create(
                    (order.OrderId ?? string.Empty).Trim(),
                    assessmentTypeData.AssessmentTypeVersion.Id,
                    (order.Description ?? string.Empty).Trim(),
                    order.Status,
                    order.ScheduledDateUtc,
                    order.EncounterId,
                    order.MaxAssessments,
                    order.ExpectedAssessmentTypeId);

                SaveOrderNotes(created.Id, order.Notes, assessmentTypeData.AssessmentTypeVersion.Id);

                transaction.Commit();
            }

            return OperationResult<OrderDto>.Ok(orderMapper.ToDto(created, encounter));
        }

        public IOperationResult UpdateOrderStatus(UpdateOrderStatusDto updateOrderStatusDto)
        {
            var order = orderRepository.Get(updateOrderStatusDto.OrderId);
            if (order == null)
            {
                return OperationResult.Error(OperationStatus.NotFound);
            }

            orderRepository.UpdateOrderStatus(order.Id, updateOrderStatusDto.Status);

            return OperationResult.Ok();
        }

        /// <summary>
        /// The checks of ValidateOrderToAssessmentsLinkData for one assessment and many orders.
        /// </summary>
        IOperationResult ValidateAssessmentToOrdersLinkData(Guid assessmentId, IList<Guid> orderIds)
        {
            if (orderIds.Count == 0)
            {
                var error = new OperationError(nameof(orderIds), "At least one order must be provided.");
                return OperationResult.Error(OperationStatus.InvalidParameter, error);
            }

            if (assessmentId == Guid.Empty)
            {
                var error = new OperationError(nameof(assessmentId), "An assessment Id must be provided.");
                return OperationResult.Error(OperationStatus.InvalidParameter, error);
            }

            var assessmentStatus = assessmentRepository.GetObjectStatus(assessmentId);
            switch (assessmentStatus)
            {
                case DomainObjectStatus.NotFound:
                    {
                        var error = new OperationError(nameof(assessmentId), "No assessment matches the provided Id.");
                        return OperationResult.Error(OperationStatus.DataNotFound, error);
                    }
                case DomainObjectStatus.Deleted:
                    {
                        var error = new OperationError(nameof(assessmentId), "Assessment has been deleted.");
                        return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                    }
            }

            foreach (var orderId in orderIds)
            {
                var orderStatus = orderRepository.GetObjectStatus(orderId);
                switch (orderStatus)
                {
                    case DomainObjectStatus.NotFound:
                        {
                            var error = new OperationError(nameof(orderIds), "No order matches the provided Id.");
                            return OperationResult.Error(OperationStatus.DataNotFound, error);
                        }
                    case DomainObjectStatus.Deleted:
                        {
                            var error = new OperationError(nameof(orderIds), "Order has been deleted.");
                            return OperationResult.Error(OperationStatus.UnprocessableEntity, error);
                        }
                }
            }

            return OperationResult.Ok();
        }
    }
}
