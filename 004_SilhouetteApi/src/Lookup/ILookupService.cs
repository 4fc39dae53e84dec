/*
 * Manages lookup types and their items. Types can be created, updated and listed, and items can be
 * searched within a type by text. A type's items move in and out as CSV, uploaded as bytes and
 * written back into a stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Lookup
{
    public interface ILookupService
    {
        IOperationResult<List<LookupTypeDto>> GetLookupTypes();
        Task<IOperationResult<LookupTypeDto>> UploadCsv(System.Guid id, byte[] csvContent);
        Task<IOperationResult<string>> GetCsv(System.Guid id, Stream stream);
        IOperationResult<LookupTypeDto> CreateLookupType(LookupTypeDto lookupTypeDto);
        IOperationResult<LookupTypeDto> UpdateLookupType(LookupTypeDto lookupTypeDto);
        IOperationResult<IReadOnlyList<LookupItemDto>> SearchLookupItems(System.Guid lookupTypeId, string searchText);
    }
}
