using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Galtetec.Compression.SdrZip;
using Galtetec.Geometry;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.Utility;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// A scan data record made of a texture image and laser lines detected on other images of the
    /// same scene. The calibration record maps the detections into 3-D.
    /// </summary>
    public abstract class SDR_ImageWithLaserDetections : SDR
    {
        protected Frame texture;

        public CalibrationRecord CalibrationRecord { get; set; }

        public ScannerInfo ScannerInfo { get; set; }

        [XmlIgnore]
        public Frame Texture
        {
            get { return texture; }
            set { texture = value; IsModified = true; }
        }

        protected SDR_ImageWithLaserDetections()
        {
        }

        protected SDR_ImageWithLaserDetections(Guid guid, CalibrationRecord calibrationRecord, ScannerInfo scannerInfo, Frame texture)
            : base(guid)
        {
            CalibrationRecord = calibrationRecord;
            ScannerInfo = scannerInfo;
            this.texture = texture;
        }

        public override string DeviceId => ScannerInfo?.cameraSerialNumber ?? CalibrationRecord?.SerialNumber;

        public override Size Resolution => texture?.Image == null ? new Size(0, 0) : new Size(texture.Image.Width, texture.Image.Height);

        public override Bitmap DrawImage(SdrDrawOption drawOption)
        {
            var size = DimensionUtility.ValidateRequestedSize(drawOption.Width, drawOption.Height, Resolution);
            var composite = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            GetCompositeImage(composite, drawOption.Laser, drawOption.LaserDetection, false);
            return composite;
        }

        internal abstract void ExtractProfiles();

        internal abstract void SetDetectedProfile(ProfilePlane laser, List<vector> raw_uv);

        internal abstract List<vector> RemoveGlitches(List<vector> raw_uv);

        internal abstract void SetFilteredProfile(ProfilePlane laser, List<vector> filt_uv);

        internal abstract List<vector> GetProfile(ProfilePlane laser, ProfileType type, ProfileSpace space);

        public abstract List<vector>[] GetProfiles();

        public abstract List<vector>[] GetProfiles(ProfileType type);

        public abstract void GetCompositeImage(Bitmap composite, bool lasers, bool detections, bool interpolated);

        protected override void ToStream(ZipFile zip)
        {
            texture.ToStream(zip, "texture");
        }

        protected override void FromStream(ZipFile zip)
        {
            texture = Frame.FromStream(zip, "texture", Version);
        }

        /// <summary>
        /// Writes the points to points/name.txt, one point a line, coordinates separated by spaces.
        /// </summary>
        protected void PointsToStream(List<vector> points, string name, ZipFile zip)
        {
            var text = new StringBuilder();
            foreach (var p in points)
            {
                var coordinates = p.ToArray();
                for (int i = 0; i < coordinates.Length; i++)
                {
                    if (i > 0)
                        text.Append(' ');
                    text.Append(coordinates[i].ToString("R", CultureInfo.InvariantCulture));
                }
                text.Append('\n');
            }
            zip.AddFileStream(name + ".txt", "points", new MemoryStream(Encoding.UTF8.GetBytes(text.ToString())));
        }

        /// <summary>Reads the points PointsToStream wrote; a missing entry gives an empty list.</summary>
        protected List<vector> PointsFromStream(string name, ZipFile zip)
        {
            var points = new List<vector>();
            string entryName = "points/" + name + ".txt";
            if (zip[entryName] == null)
                return points;
            using (var ms = new MemoryStream())
            {
                zip.Extract(entryName, ms);
                foreach (var line in Encoding.UTF8.GetString(ms.ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = line.Split(' ');
                    var coordinates = new double[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                        coordinates[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
                    points.Add(new vector(coordinates));
                }
            }
            return points;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && texture != null)
            {
                texture.Dispose();
                texture = null;
            }
            base.Dispose(disposing);
        }
    }
}
