/*
 * Turns a Star1 cable SDR, delivered as zip archive bytes, into an SDR_AllStar. Four raw laser
 * frames and one JPEG texture are read from the images folder. Each has a sidecar XML whose child
 * elements fill in the frame's settings, and metadata.xml supplies the calibration and scanner
 * info. A missing archive entry raises InvalidCableSdrException, while a missing setting element
 * reads as 0. One UTC timestamp is taken per conversion and stamped on every frame and on the SDR.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.Serialization;
using Galtetec.ImageProcessing;
using Silhouette.Common.Util;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Scanner.Star1Cable
{
	public class CableSdrConverter : ICableSdrConverter
	{
		/// <summary>
		/// Accepts only data whose parts have all arrived, then converts the reassembled bytes.
		/// </summary>
		public SDR Convert(CableSdrData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			if (!data.IsComplete())
			{
				throw new InvalidOperationException("Cannot create an sdr when the data is incomplete");
			}

			return Convert(data.Data);
		}

		public SDR Convert(byte[] data)
		{
			using (var dataStream = new MemoryStream(data))
			{
				using (var archive = new ZipArchive(dataStream))
				{
					// Taken once so that all five frames and the SDR share the same creation date.
					var now = SystemTime.UtcNow();

					// Array order matters: the constructor below takes the texture (index 4)
					// first, then the three single-laser frames, then the combined Laser_1_2_3
					// frame.
					var extractedFrames = new[]
					{
							ExtractRawFrame(archive, "Laser_1_On", now),
							ExtractRawFrame(archive, "Laser_2_On", now),
							ExtractRawFrame(archive, "Laser_3_On", now),
							ExtractRawFrame(archive, "Laser_1_2_3", now),
							ExtractJpgFrame(archive, "texture", now),
					};

					var (calibration, scannerInfo) = GetImageMetaData(archive);

					return new SDR_AllStar(calibration, scannerInfo, extractedFrames[4], extractedFrames[0],
						extractedFrames[1], extractedFrames[2], extractedFrames[3])
					{CreationDate = now};
				}

			}
		}

		/// <summary>
		/// Reads metadata.xml and deserializes its CalibrationRecord and ScannerInfo child
		/// elements. The calibration must come out as a CalibrationRecord_Star, otherwise
		/// InvalidCableSdrException is thrown.
		/// </summary>
		private static (CalibrationRecord_Star calibration, ScannerInfo scannerInfo) GetImageMetaData(ZipArchive archive)
		{
			var entry = archive.GetEntry("metadata.xml");
			if (entry == null)
			{
				throw new InvalidCableSdrException("Missing metadata.xml");
			}

			using (var stream = entry.Open())
			{
				var root = XElement.Load(stream);

				//Calibration
				var calibration = ReadObjectFromSdrMetaData<CalibrationRecord>(root);
				var scannerInfo = ReadObjectFromSdrMetaData<ScannerInfo>(root);

				if (!(calibration is CalibrationRecord_Star record))
				{
					throw new InvalidCableSdrException("Calibration must be of type CalibrationRecord_Star");
				}

				return (record, scannerInfo);
			}
		}

		/// <summary>
		/// Finds the direct child of the root named after T, for example &lt;ScannerInfo&gt; for
		/// ScannerInfo, and deserializes that element alone with XmlSerializer. A missing element
		/// throws rather than yielding a default.
		/// </summary>
		private static T ReadObjectFromSdrMetaData<T>(XElement xmlRoot)
		{
			var element = xmlRoot.Element(typeof(T).Name);

			if (element == null)
			{
				throw new InvalidCableSdrException($"Missing {typeof(T).Name} element in metadata.xml");
			}

			var calibrationSerializer = new XmlSerializer(typeof(T));
			return (T) calibrationSerializer.Deserialize(element.CreateReader());
		}

		/// <summary>
		/// The frame's XML is read first because its SensorWidth and SensorHeight size the pixel
		/// array. The same parsed root then fills in the frame settings, and absent size elements
		/// make a 0-sized array.
		/// </summary>
		private static Frame ExtractRawFrame(ZipArchive archive, string name, DateTime creationDate)
		{
			var root = LoadMetaData(archive, name);

			var height = ReadInt(root, "SensorHeight");
			var width = ReadInt(root, "SensorWidth");

			var sensorSize = new Size(width, height);

			var frame = ReadRawImageFrame(archive, name, sensorSize);

			SetFrameMetaData(root, frame);

			frame.CreationDate = creationDate;

			return frame;
		}

		/// <summary>
		/// A JPEG frame needs no size up front, so the image is read first and its XML is loaded
		/// afterwards through the overload below.
		/// </summary>
		private static Frame ExtractJpgFrame(ZipArchive archive, string name, DateTime creationDate)
		{
			var frame = ReadJpgImageFrame(archive, name);

			SetFrameMetaData(archive, name, frame);

			frame.CreationDate = creationDate;

			return frame;
		}

		/// <summary>
		/// Loads images/{name}.xml, for example images/Laser_1_On.xml, fully into memory before the
		/// entry stream is closed.
		/// </summary>
		private static XElement LoadMetaData(ZipArchive archive, string name)
		{
			var metaDataEntry = archive.GetEntry($"images/{name}.xml");
			if (metaDataEntry == null)
			{
				throw new InvalidCableSdrException($"Missing metadata for frame {name}");
			}

			using (var metaStream = metaDataEntry.Open())
			{
				return XElement.Load(metaStream);
			}
		}

		private static void SetFrameMetaData(ZipArchive archive, string name, Frame frame)
		{
			var root = LoadMetaData(archive, name);
			SetFrameMetaData(root, frame);
		}

		/// <summary>
		/// Copies each known setting from the child elements of the frame XML. Any absent element
		/// leaves that property at 0 through ReadDouble or ReadInt.
		/// </summary>
		private static void SetFrameMetaData(XElement xmlRoot, Frame frame)
		{
			//Frame
			frame.RedGain = ReadDouble(xmlRoot, "RedGain");
			frame.BlueGain = ReadDouble(xmlRoot, "BlueGain");
			frame.GreenGain = ReadDouble(xmlRoot, "GreenGain");
			frame.PreampGain = ReadDouble(xmlRoot, "PreampGain");
			frame.LensAperture = ReadDouble(xmlRoot, "LensAperture");
			frame.LensFocalLength = ReadDouble(xmlRoot, "LensFocalLength");
			frame.LensFocalDistance = ReadDouble(xmlRoot, "LensFocalDistance");
			frame.Brightness = ReadDouble(xmlRoot, "Brightness");
			frame.Contrast = ReadDouble(xmlRoot, "Contrast");
			frame.Saturation = ReadDouble(xmlRoot, "Saturation");
			frame.Gamma = ReadDouble(xmlRoot, "Gamma");
			frame.CaptureDuration = ReadDouble(xmlRoot, "CaptureDuration");
			frame.AutomaticExposureDuration = ReadDouble(xmlRoot, "AutomaticExposureDuration");
			frame.EdgeEnhancement = ReadInt(xmlRoot, "EdgeEnhancement");
			frame.DecimationType = ReadInt(xmlRoot, "DecimationType");
			frame.DeBayerLength = ReadInt(xmlRoot, "DeBayerLength");
			frame.SensorHeight = ReadInt(xmlRoot, "SensorHeight");
			frame.SensorWidth = ReadInt(xmlRoot, "SensorWidth");
			frame.InterpolationFactor = ReadInt(xmlRoot, "InterpolationFactor");
			frame.DecimationFactor = ReadInt(xmlRoot, "DecimationFactor");
			frame.RoiUlhVerticalOffset = ReadDouble(xmlRoot, "RoiUlhVerticalOffset");
			frame.RoiUlhHorizontalOffset = ReadDouble(xmlRoot, "RoiUlhHorizontalOffset");
			frame.Exposure = -1; //Not used on star1
			frame.ShutterPeriod = ReadDouble(xmlRoot, "ShutterPeriod");
			frame.AnalogGain = ReadDouble(xmlRoot, "AnalogGain");
			frame.DigitalGain = ReadDouble(xmlRoot, "DigitalGain");
			frame.CaptureTime = ReadDouble(xmlRoot, "CaptureTime");
			frame.CompressionQuality = ReadInt(xmlRoot, "CompressionQuality");
		}

		private static double ReadDouble(XElement root, string name)
		{
			var element = root.Element(name);
			if (element == null)
			{
				//Default to 0
				return 0;
			}

			// Parsed with the invariant culture, so text such as 1.5 reads the same whatever the
			// machine's locale.
			return double.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static int ReadInt(XElement root, string name)
		{
			var element = root.Element(name);
			if (element == null)
			{
				//Default to 0
				return 0;
			}

			// Malformed or out-of-range text throws FormatException or OverflowException instead
			// of defaulting to 0.
			return int.Parse(element.Value);
		}

		/// <summary>
		/// Buffers the whole images/{name}.raw entry, then copies its first array.Size bytes into
		/// the unmanaged buffer of a PixelArray sized from the sensor dimensions.
		/// </summary>
		private static Frame ReadRawImageFrame(ZipArchive archive, string name, Size sensorSize)
		{
			var entry = archive.GetEntry($"images/{name}.raw");
			if (entry == null)
			{
				throw new InvalidCableSdrException($"Missing raw image {name}");
			}

			using (var imageStream = entry.Open())
			{
				using (var bufferStream = new MemoryStream())
				{
					imageStream.CopyTo(bufferStream);
					var buffer = bufferStream.ToArray();

					var array = new PixelArray(sensorSize.Width, sensorSize.Height);
					Marshal.Copy(buffer, 0, array.Buffer, array.Size);
					return new Frame(array);
				}
			}
		}

		private static Frame ReadJpgImageFrame(ZipArchive archive, string name)
		{
			// This is only the memory stream's starting capacity: 2,500,000 bytes for the texture
			// and 500,000 for any other name. The stream grows if an image is larger.
			var imageCapacity = name == "texture" ? 2500000 : 500000;

			var entry = archive.GetEntry($"images/{name}.jpg");
			if (entry == null)
			{
				throw new InvalidCableSdrException($"Missing jpg image {name}");
			}

			using (var imageStream = entry.Open())
			{
				using (var bufferStream = new MemoryStream(imageCapacity))
				{
					imageStream.CopyTo(bufferStream);

					return new Frame(bufferStream.ToArray());
				}
			}
		}
	}
}
