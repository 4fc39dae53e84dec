using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for the images within a surface model set.
    /// </summary>
    public interface ISurfaceModelImage_dataAccess : IDataAccessBase<SurfaceModelImage_rowdata>
    {
        /// <summary>
        /// Returns the image at a given index in a set.
        /// </summary>
        SurfaceModelImage_rowdata SelectByImageSetAndIndex(Guid surfaceModelImageSetId, Int32 imageIndex);

        /// <summary>
        /// Returns all images in a set.
        /// </summary>
        List<SurfaceModelImage_rowdata> SelectByImageSet(Guid surfaceModelImageSetId);

        /// <summary>
        /// Counts the number of images in a set - if <paramref name="state"/> is int non null then the number of images
        /// with the given state is returned.
        /// </summary>
        int CountBySet(Guid surfaceModelImageSetId, SurfaceModelImageStatus? state);

    }
}
