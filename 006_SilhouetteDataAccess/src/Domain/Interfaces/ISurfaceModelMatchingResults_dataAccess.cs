/*
 * Declares data access for surface model matching results, adding to the base operations a
 * single-row lookup by image set id.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISurfaceModelMatchingResults_dataAccess : IDataAccessBase<SurfaceModelMatchingResults_rowdata>
    {
        SurfaceModelMatchingResults_rowdata SelectByImageSetId(Guid imageSetId);
    }
}
