/*
 * Camera orientation, field of view, offsets along three axes, and physical width and height,
 * stored in the JSON of a ScanDataRecordLite. Json.NET restores them through the constructor,
 * matching values by parameter name.
 */
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord
{
    public class ScanDataRecordLiteCameraInformation
    {
        [JsonConstructor]
        public ScanDataRecordLiteCameraInformation(UIDeviceOrientation orientation, double fieldOfView, double xOffset, double yOffset, double zOffset, int physicalWidth, int physicalHeight)
        {
            Orientation = orientation;
            FieldOfView = fieldOfView;
            XOffset = xOffset;
            YOffset = yOffset;
            ZOffset = zOffset;
            PhysicalWidth = physicalWidth;
            PhysicalHeight = physicalHeight;
        }

        public UIDeviceOrientation Orientation { get; }

        /// <summary>
        /// Unlike the other properties here, this one has a setter, so it can be changed after the
        /// object is read.
        /// </summary>
        public double FieldOfView { get; set; }

        public double XOffset { get; }

        public double YOffset { get; }

        public double ZOffset { get; }

        public int PhysicalWidth { get; }

        public int PhysicalHeight { get; }
    }
}
