using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Silhouette.Processing.ImageProcessing
{
	/// <summary>
	/// Defines a series of image utilities
	/// </summary>
	public static class ImageUtilities
	{
		#region public methods

		/// <summary>
		/// Exif data key for orientation
		/// </summary>
		public const int ExifOrientationTagId = 274;

		/// <summary>
		/// Resizes the specified image.
		/// Note: If mapping to an immutable pixel format with reduced color space, the result will be an aliased image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="newSize">The size of the image to produce (scaling if required good quality is obtained using bi-cubic interpolation).</param>
		/// <returns>The scaled image</returns>
		/// <exception cref="ArgumentNullException">The image or resize argument are null</exception>
		/// <remarks>Based on http://stackoverflow.com/questions/1922040/resize-an-image-c-sharp-without-losing-quality </remarks>
		public static Bitmap Resize(this Image image, Size newSize)
		{
			// Only the image is checked; a zero or negative width or height in newSize makes the
			// Bitmap constructor throw.
			if (image == null)
			{
				throw new ArgumentNullException(nameof(image));
			}

			var destRect = new Rectangle(0, 0, newSize.Width, newSize.Height);
			// The caller owns the returned bitmap and must dispose it. Width and height are scaled
			// independently, so the aspect ratio is not kept.
			var result = new Bitmap(newSize.Width, newSize.Height);

			// need to maintain the resolution
			result.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using (var graphics = Graphics.FromImage(result))
			{
				// SourceCopy overwrites destination pixels, alpha included, instead of blending
				// onto the blank bitmap.
				graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				using (var wrapMode = new ImageAttributes())
				{
					// Mirroring the source past its edges gives the bicubic filter real pixels to
					// sample there, so the border of the result does not fade toward transparent.
					wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets a value indicating whether the specified data is a valid JPEG
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns><c>true</c> if the data looks to be a JPEG, otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is null</exception>
		public static bool IsJpegData(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			if (data.Length < 4)
			{
				return false; // So small it's definitely not a jpeg
			}

			// note: Not all jpegs are going to have the 0xff 0xd9 at the end, sometimes e.g. the kinect jpegs come out similar to 0xff 0xd7.
			return data[0] == 0xff && data[1] == 0xd8 && data[data.Length - 2] == 0xff;
		}

		/// <summary>
		/// Attempts to get the image size from JPEG data if valid, otherwise returns <see cref="Size.Empty"/>.
		/// </summary>
		/// <param name="data">The data to check</param>
		/// <param name="size">Retrieves the image size if the data is a valid JPEG.</param>
		/// <returns><c>true</c> if the data is a valid JPEG, otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is null</exception>
		/// <remarks>Use this method if you need to quickly determine a JPEG size without actually creating an Image/Bitmap from the data </remarks>
		public static bool TryGetJpegSize(byte[] data, out Size size)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			size = Size.Empty;

			if (!IsJpegData(data))
			{
				return false; // Couldn't find a JPEG header (or it was too small).
			}

			// Scanning starts at SOI (FF D8), which has no length field and is stepped over as a
			// two-byte marker.
			int offset = 0;

			while (offset < data.Length - 2)
			{
				byte hex1 = data[offset];
				byte hex2 = data[offset + 1];

				// After a segment is skipped, offset must land exactly on the next FF; a wrong
				// length field ends the scan with false.
				if (hex1 != 0xff)
				{
					return false; // Oddly a JPEG marker must start with ff.
				}

				// offset now points at the segment's two-byte big-endian length.
				offset += 2;

				// TEM (01) and 0xD1 to 0xD8 carry no length field, so only the two marker bytes
				// are consumed.
				if (hex2 == 1 || (hex2 >= 209 && hex2 <= 216))
				{
					continue;
				}

				// Only the baseline frame header SOF0 (0xC0) is read; other frame types are
				// skipped as ordinary segments. After the marker it holds length (2), precision
				// (1), height (2), width (2), hence offsets 3 and 5.
				if (hex2 == 192)
				{
					// Example: bytes 0x01 0xE0 give a height of 1 * 256 + 224 = 480.
					var height = (data[offset + 3] * 256) + data[offset + 4];
					var width = (data[offset + 5] * 256) + data[offset + 6];

					size = new Size(width, height);
					return true; // We successfully got the size, just return it.
				}

				// The length counts its own two bytes, so adding it lands on the next marker.
				// Example: 0x00 0x10 skips 16 bytes.
				var length = (data[offset] * 256) + data[offset + 1];
				offset += length; // Skip ahead to the next marker.
			}

			return false; // Ran out of data, or it wasn't a valid JPEG.
		}

		/// <summary>
		/// Determine the transform required to normalise the image
		/// </summary>
		/// <param name="image">The image to check.</param>
		/// <returns>
		/// The rotation required to normalise orientation (in degree), 0 if already normalised, or -1 if the EXIF orientation data couldn't be read.
		/// </returns>
		public static int NormalisationRotationRequired(this Image image)
		{
			// -1 covers both a missing orientation tag and an orientation that is not mapped
			// below.
			if (!image.PropertyIdList.Contains(ExifOrientationTagId))
			{
				// Doesn't have exif metadata
				return -1;
			}

			var orientationMetadata = image.GetPropertyItem(ExifOrientationTagId);
			// Only the first byte of the raw tag value is read.
			var orientation = orientationMetadata.Value[0];
			var requiredRotation = -1;

			// Only 1, 3, 6 and 8 map to a rotation; the mirrored orientations 2, 4, 5 and 7 also
			// return -1 because they need a flip.
			if (orientation >= 1 && orientation <= 8)
			{
				switch (orientation)
				{
					case 1:
						requiredRotation = 0;
						break;
					case 3:
						requiredRotation = 180;
						break;
					case 6:
						requiredRotation = 90;
						break;
					case 8:
						requiredRotation = 270;
						break;
				}
			}

			return requiredRotation;
		}

		/// <summary>
		/// Normalizes the orientation and returns the expected orientation (according to the EXIF metadata) whether the orientation was normalized or not.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <returns>The image orientation according to the EXIF metadata - will return 1 if no metadata is found which means TopLeft.</returns>
		public static int NormalizeOrientation(this Image image)
		{
			// The image is changed in place; without the tag it is left untouched and 1 is
			// reported.
			if (!image.PropertyIdList.Contains(ExifOrientationTagId))
			{
				// Doesn't have exif metadata
				return 1;
			}

			var orientationMetadata = image.GetPropertyItem(ExifOrientationTagId);
			var orientation = orientationMetadata.Value[0];

			if (orientation >= 1 && orientation <= 8)
			{
				switch (orientation)
				{
					case 2:
						image.RotateFlip(RotateFlipType.RotateNoneFlipX);
						break;
					case 3:
						image.RotateFlip(RotateFlipType.Rotate180FlipNone);
						break;
					case 4:
						image.RotateFlip(RotateFlipType.Rotate180FlipX);
						break;
					case 5:
						image.RotateFlip(RotateFlipType.Rotate90FlipX);
						break;
					case 6:
						image.RotateFlip(RotateFlipType.Rotate90FlipNone);
						break;
					case 7:
						image.RotateFlip(RotateFlipType.Rotate270FlipX);
						break;
					case 8:
						image.RotateFlip(RotateFlipType.Rotate270FlipNone);
						break;
				}

				// The tag is removed once the pixels are turned, so a viewer honouring EXIF does
				// not turn the result a second time. Orientation 1 needs no pixel change but still
				// loses its tag.
				image.RemovePropertyItem(ExifOrientationTagId);
				// The value returned is the orientation before normalising.
				return orientation;
			}

			// Default is TopLeft (e.g. 1) - nothing required
			return 1;
		}

		/// <summary>
		/// Save the image in jpeg format to the outputStream - defaults compression quality to 90
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="outputStream">The output stream.</param>
		/// <param name="quality">The output quality desired</param>
		/// <exception cref="ArgumentNullException"><paramref name="image"/> or <paramref name="outputStream"/> is null</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="quality"/> is outside the range 0 and 100</exception>
		public static void SaveAsJpeg(this Image image, Stream outputStream, long quality = 90)
		{
			if (image == null)
			{
				throw new ArgumentNullException(nameof(image));
			}

			if (outputStream == null)
			{
				throw new ArgumentNullException(nameof(outputStream));
			}

			// The range is inclusive: 0 and 100 are accepted.
			if (quality < 0 || quality > 100)
			{
				throw new ArgumentOutOfRangeException(nameof(quality), "Quality must be in range 0-100");
			}

			// Using jpeg encoder with custom quality
			var encoderInfo = GetEncoder(ImageFormat.Jpeg);
			var encoderParameters = new EncoderParameters(1);
			// quality stays a long so this picks the EncoderParameter overload that stores a long
			// value.
			encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);

			// Writing starts at the stream's current position and the stream is left open.
			image.Save(outputStream, encoderInfo, encoderParameters);
		}

		/// <summary>
		/// Gets an encoder of the specified type.
		/// </summary>
		/// <param name="format">The image format..</param>
		/// <returns>The codec for passing to the save method where applicable</returns>
		/// <exception cref="ApplicationException">Unable to find requested encoder</exception>
		public static ImageCodecInfo GetEncoder(ImageFormat format)
		{
			// The first codec whose FormatID equals the format's Guid is returned; no match
			// throws.
			var possibleEncoders = ImageCodecInfo.GetImageDecoders();

			foreach (var encoder in possibleEncoders)
			{
				if (encoder.FormatID == format.Guid)
				{
					return encoder;
				}
			}

			throw new ApplicationException("Unable to find requested encoder");
		}

		#endregion public methods
	}
}
