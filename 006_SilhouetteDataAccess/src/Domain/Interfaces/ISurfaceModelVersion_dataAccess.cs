/*
 * Declares data access for surface model versions, with listing, the latest version and lookup by
 * version number.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISurfaceModelVersion_dataAccess : IDataAccessBase<SurfaceModelVersion_rowdata>
    {
        IList<SurfaceModelVersion_rowdata> SelectAll();

        SurfaceModelVersion_rowdata SelectLatest();

        /// <summary>
        /// Deleted versions are left out unless includeDeleted is set to true.
        /// </summary>
        SurfaceModelVersion_rowdata SelectByVersion(Int32 version, bool includeDeleted = false);
    }
}
