/*
 * Exports an image from options, or renders a bitmap of a given image capture.
 */
using System.Drawing;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    public interface IImageExporter
    {
        ExportImageResult ExportImage(ImageOptions imageOptions);
        Bitmap GetImage(ImageOptions options, ImageCapture imageCapture);
    }
}
