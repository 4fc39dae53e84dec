/*
 * Declares storage operations for data archives: creating one from a staff user, names and unit
 * ids, reading one or all, and updating its job id or status by archive id.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IDataArchiveRepository
    {
        /// <summary>
        /// Returns a DataArchive by Id.
        /// </summary>
        DataArchive Get(Guid dataArchiveId);

        IList<DataArchive> GetAll();
        
        /// <summary>
        /// The unit ids are taken as a sequence, so any enumerable collection can be passed.
        /// </summary>
        DataArchive CreateDataArchive(Guid staffUserId, string archiveName, string instanceName, IEnumerable<Guid> unitIds);
        
        void UpdateDataArchiveHangfireJobId(Guid dataArchiveId, string hangFireJobId);

        void UpdateDataArchiveStatus(Guid dataArchiveId, DataArchiveStatus status);
    }
}
