using System;
using Galtetec.Compression.SdrZip;
using Silhouette.Common.Util;
using Silhouette.Processing.Calibration;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// An all-lasers Star record that also keeps zoomed captures of the three laser lines and of
    /// the texture.
    /// </summary>
    public class SDR_CompositeAllStar : SDR_AllStar
    {
        public Frame Laser_1_Zoom;

        public Frame Laser_2_Zoom;

        public Frame Laser_3_Zoom;

        public Frame TextureZoom;

        public SDR_CompositeAllStar(CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo,
            Frame texture, Frame laser1, Frame laser2, Frame laser3, Frame laser123,
            Frame laser1Zoom, Frame laser2Zoom, Frame laser3Zoom, Frame textureZoom, bool extractProfiles)
            : base(GuidSequential.NewGuid(), calibrationRecord, scannerInfo, texture, laser1, laser2, laser3, laser123, extractProfiles)
        {
            Laser_1_Zoom = laser1Zoom;
            Laser_2_Zoom = laser2Zoom;
            Laser_3_Zoom = laser3Zoom;
            TextureZoom = textureZoom;
        }

        public SDR_CompositeAllStar()
        {
        }

        protected override void ToStream(ZipFile zip)
        {
            base.ToStream(zip);
            Laser_1_Zoom?.ToStream(zip, "Laser_1_Zoom");
            Laser_2_Zoom?.ToStream(zip, "Laser_2_Zoom");
            Laser_3_Zoom?.ToStream(zip, "Laser_3_Zoom");
            TextureZoom?.ToStream(zip, "TextureZoom");
        }

        protected override void FromStream(ZipFile zip)
        {
            base.FromStream(zip);
            Laser_1_Zoom = zip["images/Laser_1_Zoom.xml"] != null ? Frame.FromStream(zip, "Laser_1_Zoom", Version) : null;
            Laser_2_Zoom = zip["images/Laser_2_Zoom.xml"] != null ? Frame.FromStream(zip, "Laser_2_Zoom", Version) : null;
            Laser_3_Zoom = zip["images/Laser_3_Zoom.xml"] != null ? Frame.FromStream(zip, "Laser_3_Zoom", Version) : null;
            TextureZoom = zip["images/TextureZoom.xml"] != null ? Frame.FromStream(zip, "TextureZoom", Version) : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Laser_1_Zoom?.Dispose();
                Laser_2_Zoom?.Dispose();
                Laser_3_Zoom?.Dispose();
                TextureZoom?.Dispose();
                Laser_1_Zoom = Laser_2_Zoom = Laser_3_Zoom = TextureZoom = null;
            }
            base.Dispose(disposing);
        }
    }
}
