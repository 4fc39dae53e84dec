using Dapper;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Interface contains methods for managing lookup table data
    /// </summary>
    public interface ISurfaceModelVersionRepository
    {
        /// <summary>
        /// Get the version for the specified id.
        /// This method does not cache.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        SurfaceModelVersion Get(Guid id);

        /// <summary>
        /// Get a surface model with the specified version number. 
        /// This method caches so that a the overhead of deserialising the XML is not incurred for 
        /// each subsequent model.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="includeDeleted">if false, this method won't return a model that's marked as deleted.</param>
        SurfaceModelVersion GetByVersion(int version, bool includeDeleted = false);

        /// <summary>
        /// Get all surface model versions, even deleted ones. If you need fewer than all, you should write a new method
        /// here so the relevant surface models can be cached if necessary.
        /// </summary>
        IList<SurfaceModelVersion> GetAll();

        /// <summary>
        /// Get the latest version (deleted or current).
        /// The latest version is the one with the highest version number.
        /// This method caches so that a the overhead of deserialising the XML is not incurred for 
        /// each subsequent model.
        /// </summary>
        SurfaceModelVersion GetLatest();
    }
}
