/*
 * Holds one captured image as a PixelArray along with camera and lens settings, and moves both
 * into and out of a zip archive. The settings are XML-serialized as "images/<name>.xml" and the
 * pixels are stored as "images/<name>.jpg" without zip compression. A frame built from raw JPEG
 * bytes keeps those bytes and writes them back unchanged. Otherwise the image is re-encoded at
 * CompressionQuality, with red and blue swapped when Version calls for it. Reading applies the
 * same swap rule using the version given to FromStream, so writer and reader must agree on the
 * version. Dispose releases the PixelArray, after which Image throws ObjectDisposedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Galtetec.ImageProcessing;
using Galtetec.Compression;
using Galtetec.Compression.SdrZip;

namespace Silhouette.Processing.ScanDataRecord
{
    public class Frame : IDisposable
    {
        /// <summary>
        /// Used by the constructors that take no quality argument and by the compressionQuality
        /// initializer. Because of that initializer, XML-deserialized frames also start at this
        /// value before any serialized CompressionQuality is applied.
        /// </summary>
        public static readonly int DefaultCompressionQuality = 90;

        // The fields are named without the underscore character because it was decided during code review that the appearance of 
        // the XML serialization outweighed the C# convention for private fields yet according to the CA conventions in the lint
        // rules fields should follow convention
#pragma warning disable 169, 108
        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "For backward compatibilitiy of XML serialization")]
        protected PixelArray image;

        /// <summary>
        /// Each protected backing field here reaches the XML only through its matching public
        /// property below, so the element names come from the property names.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "For backward compatibility of XML serialization")]
        protected int exposure;

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "For backward compatibility of XML serialization")]
        protected double shutterPeriod;

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "For backward compatibility of XML serialization")]
        protected double analogGain;

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "For backward compatibility of XML serialization")]
        protected double digitalGain;

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "For backward compatibility of XML serialization")]
        protected double captureTime;
#pragma warning restore 169, 108

        /// <summary>
        /// These public fields are written as plain XML elements. copyFrameParameters copies them
        /// along with the property-backed values, but not CaptureTime, CompressionQuality or
        /// Version.
        /// </summary>
        public DateTime CreationDate;
        public double MasterGain;
        public double RedGain;
        public double GreenGain;
        public double BlueGain;
        public double PreampGain;
        public double LensAperture;
        public double LensFocalLength;
		public double LensFocalDistance;
        public double Brightness;
        public double Contrast;
        public double Saturation;
        public double Gamma;
        public double PixelClock;
        public double CaptureDuration;
        public double AutomaticExposureDuration;
        public int EdgeEnhancement;
        public int DecimationType;
        public int DeBayerLength;
        public int SensorHeight;
        public int SensorWidth;
        public int InterpolationFactor;
        public int DecimationFactor;
        public double RoiUlhVerticalOffset;
        public double RoiUlhHorizontalOffset;

		/// <summary>
		/// Pixels are kept out of the metadata XML and travel as a separate image entry instead.
		/// </summary>
		[XmlIgnore]
        public PixelArray Image
        {
            get
            {
                // A null image means the frame has been disposed, or was created by the protected
                // constructor and not yet filled by FromStream.
                if (image == null)
                {
                    throw new ObjectDisposedException("Frame");
                }

                return image;
            }
            // The setter does not dispose a previously held image, so the caller owns the old one.
            set { image = value; }
        }

        public int Exposure
        {
            get { return exposure; }
            set { exposure = value; }
        }

        public double ShutterPeriod
        {
            get { return shutterPeriod; }
            set { shutterPeriod = value; }
        }

        public double AnalogGain
        {
            get { return analogGain; }
            set { analogGain = value; }
        }

        public double DigitalGain
        {
            get { return digitalGain; }
            set { digitalGain = value; }
        }

        public double CaptureTime
        {
            get { return captureTime; }
            set { captureTime = value; }
        }

        public int CompressionQuality
        {
            get { return compressionQuality; }
            set { compressionQuality = value; }
        }

        private int compressionQuality = DefaultCompressionQuality;
        /// <summary>
        /// Only the byte[] constructor sets this. When it is non-null, both ToStream paths write
        /// these exact bytes instead of re-encoding Image.
        /// </summary>
        [XmlIgnore]
        private readonly byte[] jpgData;
        
        /// <summary>
        /// Not serialized, so a loaded frame gets its version from the caller of FromStream. Until
        /// then it defaults to V1.
        /// </summary>
        [XmlIgnore]
        public SDRVersion Version { get; set; } = SDRVersion.V1;
        
        /// <summary>
        /// For backwards compatibility for scans that were captured pre 10.2.7 release
        /// </summary>
        protected Frame()
        {
        }

        /// <summary>
        /// Decodes the bytes once to fill Image and also keeps the originals. No red/blue swap is
        /// applied here, unlike ReadJpegImageFromStream.
        /// </summary>
        public Frame(byte[] jpgData)
        {
            this.jpgData = jpgData ?? throw new ArgumentNullException(nameof(jpgData));
            using (var stream = new MemoryStream(jpgData))
            using (var bmp = (Bitmap)System.Drawing.Image.FromStream(stream))
            {
                // The PixelArray is built while both the bitmap and its source stream are still
                // open, since GDI+ bitmaps loaded from a stream depend on that stream.
                Image = new PixelArray(bmp);
            }
        }

        public Frame(Bitmap bmp) : this(bmp, DefaultCompressionQuality)
        {
        }

        public Frame(Bitmap bmp, int compressionQuality)
        {
            Image = new PixelArray(bmp);
            this.compressionQuality = compressionQuality;
        }

        public Frame(PixelArray image) : this(image, DefaultCompressionQuality)
        {
        }

        public Frame(PixelArray image, int compressionQuality)
        {
            // Stores the caller's PixelArray by reference, so disposing this frame disposes that
            // array too.
            this.image = image;
            this.compressionQuality = compressionQuality;
        }

        public Frame(int width, int height) : this(width, height, DefaultCompressionQuality)
        {
        }

        public Frame(int width, int height, int compressionQuality)
        {
            image = new PixelArray(width, height);
            this.compressionQuality = compressionQuality;
        }

        

        /// <summary>Payload data stream write</summary>
        /// <param name="filename">a stream to write payload data record</param>
        public void ToStream(string filename)
        {
            // FileMode.Create truncates any existing file at that path.
            using (Stream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                ToStream(output);
            }
        }

        public void ToStream(Stream s)
        {
            // The stored JPEG is copied verbatim, so compressionQuality and Version have no effect
            // on this path.
            if (jpgData != null)
            {
                using (MemoryStream jpgStream = new MemoryStream(jpgData))
                {
                    jpgStream.Seek(0, SeekOrigin.Begin);
                    jpgStream.CopyTo(s);
                }
                return;
            }
            using (var bmp = Image.ToBitmap())
            {
                // The channel order written depends on Version, so a frame must be read back with
                // the same version to get the original order.
                if (Version.SwapRedBlueChannels())
                {
                    JPEGUtil.SwapRedAndBlueChannels(bmp);
                }

                JPEGUtil.SaveJPEG(bmp, s, compressionQuality);
            }
        }

        /// <summary>Payload data stream write</summary>
        /// <param name="zip">a zip file stream</param>
        public void ToStream(ZipFile zip, string name, bool lossless)
        {
            // A true lossless flag throws before anything is added to the zip.
            if (lossless)
            {
                throw new NotImplementedException("PNG SDRs are only supported in debug software");
            }

            // The metadata entry is added first, before the image entry that shares the same base
            // name.
            zip.AddFileStream<Frame>(name + ".xml", "images", this);

            if (lossless)
            {
                MemoryStream imgStream = new MemoryStream();
                WritePngImageToStream(image, imgStream);
                imgStream.Seek(0, SeekOrigin.Begin);
                ZipEntry imgEntry = zip.AddFileStream(name + ".png", "images", imgStream);
                imgEntry.CompressionMethod = 0;
                imgEntry.ForceNoCompression = true;
            }

            MemoryStream imgStream2;
            if (jpgData != null)
            {
                imgStream2 = new MemoryStream(jpgData);
            }
            else
            {
                imgStream2 = new MemoryStream();
                // Re-encoding leaves the stream position at the end, which is why the rewind below
                // is needed before the zip reads it.
                WriteJpegImageToStream(image, imgStream2, compressionQuality);
            }
            // Rewinds so AddFileStream reads the stream from the start.
            imgStream2.Seek(0, SeekOrigin.Begin);
            var img2Entry = zip.AddFileStream(name + ".jpg", "images", imgStream2);
            // JPEG data is already compressed, so the entry is stored as-is with method 0 and
            // compression forced off.
            img2Entry.CompressionMethod = 0;
            img2Entry.ForceNoCompression = true;
        }

        public void ToStream(ZipFile zip, string name)
        {
            ToStream(zip, name, false);
        }

        /// <summary>
        /// Here the ".jpg" entry holds raw 3-byte-per-pixel data rather than an encoded JPEG, and
        /// its length must match the given size exactly. For example, a 640x480 size needs 921600
        /// bytes. Version is not set on this path, and the red/blue swap is applied
        /// unconditionally.
        /// </summary>
        public static Frame FromCalibrationStream(ZipFile zip, string name, Size size)
        {
            var frame = zip.Extract<Frame>("images/" + name + ".xml");

            using (var imgStream = new MemoryStream())
            {
                zip.Extract("images/" + name + ".jpg", imgStream);
                var imgData = imgStream.ToArray();
                var numBytes = size.Width * size.Height * 3;

                if (numBytes != imgData.Length)
                {
                    throw new InvalidOperationException("Invalid calibration stream");
                }

                unsafe
                {
                    // Pinning keeps the array address fixed while the PixelArray is constructed
                    // from the raw pointer.
                    fixed (byte* ptr = imgData)
                    {
                        frame.image = new PixelArray(size.Width, size.Height, (IntPtr)ptr);
                        frame.image.SwapRB();
                    }
                }
            }

            return frame;
        }

        /// <summary>Frame creation from a file stream</summary>
        /// <param name="zip">a zip file stream to read metadata and image data</param>
        public static Frame FromStream(ZipFile zip, string name, SDRVersion version)
        {
            bool lossless = false;
            // Deserializes the metadata through the protected constructor. Version is then
            // assigned before the image is read, because the read-side channel swap depends on it.
            var frame = zip.Extract<Frame>("images/" + name + ".xml");

            frame.Version = version;
            var imgName = "images/" + name + ".png";
            if (lossless && zip[imgName] != null)
            {
                using (var imgStream = new MemoryStream())
                {
                    zip.Extract(imgName, imgStream);
                    imgStream.Seek(0, SeekOrigin.Begin);
                    frame.Image = ReadPngImageFromStream(imgStream, frame.Version);
                }
            }
            else
            {
                using (var imgStream = new MemoryStream())
                {
                    zip.Extract("images/" + name + ".jpg", imgStream);
                    imgStream.Seek(0, SeekOrigin.Begin);
                    // Assigns the field directly. The Image setter would have the same effect
                    // here.
                    frame.image = ReadJpegImageFromStream(imgStream, frame.Version);
                }
            }

            return frame;
        }
        
        /// <summary>
        /// Mirrors ToStream(Stream) for the re-encode path, with the same Version-driven swap and
        /// quality setting.
        /// </summary>
        private void WriteJpegImageToStream(PixelArray image, MemoryStream ms, int compressionQuality)
        {
            using (Bitmap bmp = image.ToBitmap())
            {
                if (Version.SwapRedBlueChannels())
                {
                    JPEGUtil.SwapRedAndBlueChannels(bmp);
                }
                JPEGUtil.SaveJPEG(bmp, ms, compressionQuality);
            }
        }

        private void WritePngImageToStream(PixelArray image, MemoryStream ms)
        {
            using (Bitmap bmp = image.ToBitmap())
            {
                if (Version.SwapRedBlueChannels())
                {
                    JPEGUtil.SwapRedAndBlueChannels(bmp);
                }
                JPEGUtil.SavePng(bmp, ms);
            }
        }

        /// <summary>
        /// Swapping red and blue is its own inverse, so applying it on read with the same version
        /// restores the channel order that existed before writing.
        /// </summary>
        private static PixelArray ReadJpegImageFromStream(MemoryStream ms, SDRVersion version)
        {
            PixelArray image = null;
            using (Bitmap bmp = (Bitmap)System.Drawing.Image.FromStream(ms))
            {
                if (version.SwapRedBlueChannels())
                {
                    JPEGUtil.SwapRedAndBlueChannels(bmp);
                }
                // Builds the PixelArray while the decoded bitmap is still alive, since the bitmap
                // is disposed when the using block ends.
                image = new PixelArray(bmp);
            }

            return image;
        }

        private static PixelArray ReadPngImageFromStream(MemoryStream ms, SDRVersion version)
        {
            using (Bitmap bmp = (Bitmap)System.Drawing.Image.FromStream(ms))
            {
                if (version.SwapRedBlueChannels())
                {
                    JPEGUtil.SwapRedAndBlueChannels(bmp);
                }

                return new PixelArray(bmp);
            }
        }

        /// <summary>
        /// The finalizer passes false, so the managed PixelArray is left for its own finalization
        /// rather than disposed here.
        /// </summary>
        ~Frame()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
		
        /// <summary>
        /// Copies capture and lens settings from another frame. The image, jpgData, CaptureTime,
        /// CompressionQuality and Version are not copied. A null fromFrame throws
        /// NullReferenceException on the first read.
        /// </summary>
        public void copyFrameParameters (Frame fromFrame) 
        {
            this.CreationDate = fromFrame.CreationDate;
            this.CaptureDuration = fromFrame.CaptureDuration;
            this.ShutterPeriod = fromFrame.ShutterPeriod;
            this.MasterGain = fromFrame.MasterGain;
            this.LensAperture = fromFrame.LensAperture;
            this.LensFocalLength = fromFrame.LensFocalLength;
			this.LensFocalDistance = fromFrame.LensFocalDistance;
			this.Brightness = fromFrame.Brightness;
			this.Contrast = fromFrame.Contrast;
			this.Saturation = fromFrame.Saturation;
			this.Gamma = fromFrame.Gamma;
			this.RedGain = fromFrame.RedGain;
			this.GreenGain = fromFrame.GreenGain;
			this.BlueGain = fromFrame.BlueGain;
			this.PreampGain = fromFrame.PreampGain;
			this.EdgeEnhancement = fromFrame.EdgeEnhancement;
			this.PixelClock = fromFrame.PixelClock;
			this.AutomaticExposureDuration = fromFrame.AutomaticExposureDuration;
			this.DeBayerLength= fromFrame.DeBayerLength;
			this.Exposure = fromFrame.Exposure;
			this.AnalogGain = fromFrame.AnalogGain;
			this.DigitalGain = fromFrame.DigitalGain;
			this.DecimationType = fromFrame.DecimationType;
            this.SensorWidth = fromFrame.SensorWidth;
            this.SensorHeight = fromFrame.SensorHeight;
			this.InterpolationFactor = fromFrame.InterpolationFactor;
			this.DecimationFactor = fromFrame.DecimationFactor;
            this.RoiUlhHorizontalOffset = fromFrame.RoiUlhHorizontalOffset;
            this.RoiUlhVerticalOffset = fromFrame.RoiUlhVerticalOffset;
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // Nulling the field makes a repeated Dispose a no-op and makes the Image getter throw
            // afterward.
            if (disposing && image != null)
            {
                image.Dispose();
                image = null;
            }
        }
    }
}
