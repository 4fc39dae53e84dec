/*
 * Declares one operation that makes sure an image capture's size is set.
 */
using log4net;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    public interface IImageCaptureSizeUpdater
    {
        void EnsureSizeIsSet(ImageCapture imageCapture);
    }
}
