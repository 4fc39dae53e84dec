using System;
using System.Drawing;
using Galtetec.Compression.SdrZip;
using Silhouette.Processing.Utility;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// A scan data record holding only a texture image.
    /// </summary>
    public class SDR_RawTexture : SDR
    {
        public ScannerInfo ScannerInfo { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Frame Texture { get; set; }

        public SDR_RawTexture()
        {
        }

        public override string DeviceId => ScannerInfo?.cameraSerialNumber;

        public override Size Resolution => Texture?.Image == null ? new Size(0, 0) : new Size(Texture.Image.Width, Texture.Image.Height);

        protected override void ToStream(ZipFile zip)
        {
            Texture.ToStream(zip, "texture");
        }

        protected override void FromStream(ZipFile zip)
        {
            Texture = Frame.FromStream(zip, "texture", Version);
        }

        public override Bitmap DrawImage(SdrDrawOption drawOption)
        {
            var size = DimensionUtility.ValidateRequestedSize(drawOption.Width, drawOption.Height, Resolution);
            var image = new Bitmap(size.Width, size.Height);
            Texture.Image.ToBitmap(image);
            return image;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Texture?.Dispose();
                Texture = null;
            }
            base.Dispose(disposing);
        }
    }
}
