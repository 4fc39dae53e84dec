/*
 * Maps a uEye sensor's maximum width and height to a camera model by exact comparison with the two
 * known sensor sizes. Any other resolution gives CameraModel.Unknown.
 */
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.uEye.IDS;

namespace Galtetec.Scanner
{
    public static class SensorInfoExtentions
    {
        public static CameraModel GetCameraModel(this SENSORINFO sensorInfo)
        {
            var size = new System.Drawing.Size(sensorInfo.nMaxWidth, sensorInfo.nMaxHeight);
            if (size == CameraSensorSize.SilhouetteStar3MP)
            {
                return CameraModel.SilhouetteStar3MP;
            }
            else if (size == CameraSensorSize.SilhouetteStar5MP)
            {
                return CameraModel.SilhouetteStar5MP;
            }
            else
            {
                return CameraModel.Unknown;
            }
        }
    }
}
