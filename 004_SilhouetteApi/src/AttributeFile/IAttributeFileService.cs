/*
 * Uploads attribute files, streams them and their thumbnails, and deletes them.
 */
using Silhouette.Common.OperationHandling;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Silhouette.Api.AttributeFile;

public interface IAttributeFileService
{
    /// <summary>
    /// The caller writes the file body through uploadCallback, which is given a Stream; patientId
    /// is optional.
    /// </summary>
    Task<OperationResult<AttributeFileDto>> UploadAsync(Guid attributeTypeId, Guid? patientId, string fileName, string contentType, Func<Stream, Task> uploadCallback);
    OperationResult<Stream> Get(Guid id);
    OperationResult<Stream> GetThumbnailStream(Guid id);
    OperationResult Delete(Guid id, bool deleteFromFileSystem);
}
