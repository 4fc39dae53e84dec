/*
 * Reads a patient's messages a page at a time, filtered by status and sorted by field and
 * direction. It also fetches a single message and acknowledges one by id.
 */
using System;
using Silhouette.Api.Image.BoundaryDetection;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.Message
{
    public interface IMessageService
    {
        IOperationResult<PaginatedDatasetResponse<MessageDto>> GetMessagesByPatientIdPaged(Guid patientId, MessageStatus status, MessageSortField sortField, SortDirection sortDirection, int pageNumber, int pageSize);
        IOperationResult<MessageDto> Get(Guid id);
        IOperationResult AcknowledgeMessage(Guid id);
    }
}
