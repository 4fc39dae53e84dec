/*
 * Declares data access for ruler rows, adding to the base operations a lookup of the rulers
 * belonging to one image capture.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IRuler_dataAccess : IDataAccessBase<Ruler_rowdata>
    {
        List<Ruler_rowdata> SelectByImageCapture(Guid imageCaptureId);
    }
}
