/*
 * Declares data access for surface model image sets, with a lookup by main image capture and a
 * query of not-accepted sets older than a cutoff.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISurfaceModelImageSet_dataAccess : IDataAccessBase<SurfaceModelImageSet_rowdata>
    {
        SurfaceModelImageSet_rowdata SelectByMainImage(Guid imageCaptureId);
        
        List<SurfaceModelImageSet_rowdata> SelectNotAcceptedData(DateTime olderThanDateTimeUtc);
    }
}
