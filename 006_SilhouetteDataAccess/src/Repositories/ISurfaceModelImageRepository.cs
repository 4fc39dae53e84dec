/*
 * Declares data access for images that belong to a surface model image set, found by id, by set,
 * or by set and index.
 */
using System;
using System.Collections.Generic;
using Dapper;
using Silhouette.DataAccess.Domain;

#pragma warning disable 1591
namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Data access methods for the image record
    /// </summary>
    public interface ISurfaceModelImageRepository
    {
        SurfaceModelImage Get(Guid id);

        IList<SurfaceModelImage> GetBySet(Guid surfaceModelImageSetId);

        /// <summary>
        /// Within a set, each image is addressed by its integer index.
        /// </summary>
        SurfaceModelImage GetBySetAndIndex(Guid surfaceModelImageSetId, int imageIndex);

        /// <summary>
        /// New images default to the Captured status when the caller passes no status.
        /// </summary>
        SurfaceModelImage Create(Guid surfaceModelImageSetId, int imageIndex, SurfaceModelImageStatus status = SurfaceModelImageStatus.Captured);

        int CountBySet(Guid surfaceModelImageSetId, SurfaceModelImageStatus? state);
    }
}
