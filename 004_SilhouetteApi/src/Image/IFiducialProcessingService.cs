/*
 * Finds a fiducial in a bitmap. Settings are optional and default to null.
 */
using System.Drawing;
using Silhouette.Processing.ImageProcessing;

namespace Silhouette.Api.Image
{
    public interface IFiducialProcessingService
    {
        Fiducial DetectFiducial(Bitmap image, FiducialSettings settings = null);
    }
}
