/*
 * Progress note operations. Notes can be listed by patient with a filter or by note id, created
 * asynchronously, fetched as the latest, and searched with paging and sorting for a user. A report
 * for a given revision comes back as a stream together with a download file name.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.ProgressNote
{
    public interface IProgressNoteService
    {
        IOperationResult<ProgressNoteDto[]> GetByPatient(Guid patientId, ProgressNoteFilter filter);
        IOperationResult<ProgressNoteDto[]> GetByProgressNote(Guid progressNoteId, bool excludeCurrent = false);
        Task<IOperationResult<ProgressNoteDto>> Create(ProgressNoteCreateDto progressNote);
        IOperationResult<ProgressNoteDto> GetLatest(Guid progressNoteId);
        IOperationResult<PaginatedDatasetResponse<ProgressNoteSearchResultDto>> SearchProgressNote(string searchText, SortDirection sortDirection, ProgressNoteSortFieldType sortField, int pageNumber, int pageSize, SilhouetteUserInfo user);
        (IOperationResult<Stream> results, string downloadFileName) GetProgressNoteReport(Guid id, int revision);
    }
}
