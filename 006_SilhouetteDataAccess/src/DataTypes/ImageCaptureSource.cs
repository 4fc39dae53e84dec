/*
 * Where an image capture came from; ImagePortfolio is zero, the default.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum ImageCaptureSource
    {
        ImagePortfolio = 0,
        ComputingDevice = 1
    }
}
