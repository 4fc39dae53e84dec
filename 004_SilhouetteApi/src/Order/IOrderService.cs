/*
 * Order operations: lookups by id, patient, wound or assessment, paged search, create, delete,
 * status changes, and links between orders and assessments. Every call except SaveOrderNotes
 * returns an IOperationResult, with DeleteOrder's result wrapped in a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Note;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.M2.Api.Dtos;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Order
{
    public interface IOrderService
    {
        IOperationResult<OrderDto> Get(Guid id);
        IOperationResult<PaginatedDatasetResponse<OrderDto>> GetByPatientPaged(Guid patientId, OrderStatus? status, OrderSortField sortField, SortDirection sortDirection, int pageNumber, int pageSize);
        IOperationResult<OrderDto[]> GetByWound(Guid woundId);
        IOperationResult<OrderDto[]> GetByAssessment(Guid assessmentId);
        /// <summary>
        /// Unlike the patient listing, sortField here is a nullable Guid, and the caller's
        /// SilhouetteUserInfo is passed in.
        /// </summary>
        IOperationResult<PaginatedDatasetResponse<OrderSearchResultDto>> Search(string searchText, FilterValue[] filters, Guid? sortField, SortDirection sortDirection, int pageNumber, int pageSize, SilhouetteUserInfo user);
        IOperationResult<PaginatedDatasetResponse<AssessmentDto>> GetLinkableAssessments(Guid orderId, int pageNumber, int pageSize);
        /// <summary>
        /// Linking works in both directions: one assessment to many orders, or one order to many
        /// assessments. Only the assessment side has an unlink call.
        /// </summary>
        IOperationResult LinkAssessmentToOrders(Guid assessmentId, IList<Guid> orderIds);
        IOperationResult LinkOrderToAssessments(Guid orderId, IList<Guid> assessmentIds);
        IOperationResult UnlinkAssessmentFromOrders(Guid assessmentId, IList<Guid> orderIds);
        IOperationResult<OrderDto> CreateOrder(OrderDto order);
        void SaveOrderNotes(Guid orderId, NoteDto[] orderNotes, Guid assessmentTypeVersionId);

        IOperationResult UpdateOrderStatus(UpdateOrderStatusDto updateOrderStatusDto);

        Task<IOperationResult> DeleteOrder(Guid id, string reason);
    }
}
