using Dapper;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Interface for all data storage specific to the Unit lookup tables
    /// </summary>
    public interface IUnitRepository
    {
        /// <summary>
        /// Returns the list of units that are clinically visible to the user
        /// </summary>
        IReadOnlyList<Unit> GetClinicallyVisibleToUser(SilhouetteUserInfo user);

        /// <summary>
        /// Returns the list of lookup values for this lookup table. This is a small list and
        /// the values are needed on each page so they are cached.
        /// </summary>
        List<Unit> GetAll();

        /// <summary>
        /// Get a single unit
        /// </summary>
        Unit Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Get a single unit by the unit name. 
        /// Returns null if the named unit doesn't exist rather than throwing.
        /// </summary>
        Unit Get(string unitName);

        /// <summary>
        /// Return a list of units that have been configured for an access group
        /// </summary>
        List<Unit> GetUnitsForAccessGroup(Guid accessGroupId);

        /// <summary>
        /// Return a list of the possible units where an export will be run
        /// </summary>
        /// <param name="clinicalExportId">The id of the export to return unit options for</param>
        List<Unit> GetByClinicalExport(Guid clinicalExportId);
        /// <summary>
        /// Return a list of the possible units for a data archive
        /// </summary>
        /// <param name="dataArchiveId">The id of the data archive to return the list of units for</param>
        List<Unit> GetByDataArchive(Guid dataArchiveId);

        /// <summary>
        /// Create a unit and cache the new record
        /// </summary>
        Unit Create(string unitName, string address = null, bool showOrders = true);

        /// <summary>
        /// Update a unit and cache the new record
        /// </summary>
        Unit Update(Guid id, string unitName, bool showOrders, string address = null);

        /// <summary>
        /// Delete a unit and cache the updated record
        /// </summary>
        void Delete(Guid id);

        /// <summary>
        /// Get a count of the number of units 
        /// </summary>
        int Count();
    }
}
