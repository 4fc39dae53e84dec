using System;
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.DataArchive
{
    /// <summary>
    /// Lists data archives and queues new ones.
    /// </summary>
    public interface IDataArchiveService
    {
        /// <summary>
        /// Get all Data Archives
        /// </summary>
        /// <returns>A list of all the Data Archives</returns>
        IOperationResult<IList<DataArchiveDto>> GetAll();

        /// <summary>
        /// Queues the archive for the background run and returns its record.
        /// </summary>
        IOperationResult<DataArchiveDto> QueueDataArchive(DataArchiveRequest request, Guid staffUserId);
    }
}
