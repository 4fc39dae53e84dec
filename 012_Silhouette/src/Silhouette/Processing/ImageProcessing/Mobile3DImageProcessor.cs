using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Silhouette.Processing.ImageProcessing
{
	/// <summary>
	/// Defines the image processor for mobile 3D images
	/// </summary>
	/// <seealso cref="Silhouette.Processing.ImageProcessing.IMobile3DImageProcessor" />
	public class Mobile3DImageProcessor : IMobile3DImageProcessor
	{
		/// <summary>
		/// Defines the results of the required transform operation determined from the image meta-data
		/// </summary>
		public enum RequiredTransformResult
		{
			/// <summary>
			/// No transform is required
			/// </summary>
			None,
			/// <summary>
			/// The transform is a simple one of the options available via the <see cref="EncoderValue"/> enumeration
			/// </summary>
			SimpleTransform,
			/// <summary>
			/// A Complex transform is required
			/// </summary>
			ComplexTransform
		}

		/// <inheritdoc />
		public async Task SaveMobile3DImage(Stream jpegData, Stream destination)
		{
			if (jpegData == null)
			{
				throw new System.ArgumentNullException(nameof(jpegData));
			}

			if (destination == null)
			{
				throw new System.ArgumentNullException(nameof(destination));
			}

			// Image.FromStream reads from jpegData, so the stream must be seekable for the rewind
			// before the verbatim copy below.
			using (var image = Image.FromStream(jpegData))
			{
				EncoderValue? rotation;

				var requiredTransform = Mobile3DImageProcessor.GetRequiredTransform(image, out rotation);

				// Simple orientations go through the JPEG transformation encoder parameter;
				// complex ones are turned in memory and re-encoded.
				if (requiredTransform == RequiredTransformResult.SimpleTransform)
				{
					if (!rotation.HasValue)
					{
						// GetRequiredTransform always sets a value together with SimpleTransform,
						// so this only guards that pairing.
						throw new System.ApplicationException("Rotation transform not supplied.");
					}

					// Transform the image and save it to file.
					TransformAndSaveImage(destination, image, rotation.Value);
					return;
				}
				else if (requiredTransform == RequiredTransformResult.ComplexTransform)
				{
					// Normalize the image and save it to file.
					image.NormalizeOrientation();
					// Saved with the default JPEG encoder settings, not through SaveAsJpeg;
					// NormalizeOrientation has already removed the tag.
					image.Save(destination, ImageFormat.Jpeg);
					return;
				}
			}

			// Reached only for None; the image is disposed by now and the original bytes, metadata
			// included, are copied unchanged.
			jpegData.Seek(0, SeekOrigin.Begin);
			await jpegData.CopyToAsync(destination).ConfigureAwait(false);
		}

		/// <summary>
		/// Transforms the and save image.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="image">The image.</param>
		/// <param name="normalizeTransforms">The normalize transforms.</param>
		private static void TransformAndSaveImage(Stream destination, Image image, EncoderValue normalizeTransforms)
		{
			// Remove the orientation from the meta-data because the image has been transformed
			if (image.PropertyIdList.Contains(ImageUtilities.ExifOrientationTagId))
			{
				// Removed before Save so the written file does not carry an orientation that the
				// transform has already applied.
				image.RemovePropertyItem(ImageUtilities.ExifOrientationTagId);
			}

			var transformEncoder = Encoder.Transformation;

			using (var encoderParams = new EncoderParameters(1))
			{
				// The enum is cast to long because the transformation parameter stores a long
				// value.
				encoderParams.Param[0] = new EncoderParameter(transformEncoder, (long)normalizeTransforms);

				var imageEncoder = ImageUtilities.GetEncoder(ImageFormat.Jpeg);
				image.Save(destination, imageEncoder, encoderParams);
			}
		}

		/// <summary>
		/// Gets the required transform.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="transform">The transform.</param>
		/// <returns></returns>
		public static RequiredTransformResult GetRequiredTransform(Image image, out EncoderValue? transform)
		{
			// transform is non-null only when SimpleTransform is returned.
			transform = null;

			if (!image.PropertyIdList.Contains(ImageUtilities.ExifOrientationTagId))
			{
				return RequiredTransformResult.None;
			}

			// 1         2       3     4         5            6           7          8

			// 888888  888888      88  88      8888888888  88                  88  8888888888
			// 88          88      88  88      88  88      88  88          88  88      88  88
			// 8888      8888    8888  8888    88          8888888888  8888888888          88
			// 88          88      88  88
			// 88          88  888888  888888

			// Rotated and need to be set straight
			// 2: horizontal flip           TransformFlipHorizontal
			// 3: 180 rotate left           TransformRotate180
			// 4: vertical flip             TransformFlipVertical   CAN'T DO THIS - UNSUPPORTED - MUST USE REMAP
			// 5: vertical flip + 90 rotate REMAP Rotation 90, then flip horiztonally
			// 6: 90 rotate right           TransformRotation90
			// 7: horizontal flip + 270 rotate  REMAP Rotation270 then flip horizontally
			// 8: 90 rotate left            TransformRotation270

			// Legend:
			// 1: "Top Left"
			// 2: "Top Right"
			// 3: "Bottom Right"
			// 4: "Bottom Left"
			// 5: "Left Top"
			// 6: "Right Top"
			// 7: "Right Bottom"
			// 8: "Left Bottom"

			var orientationMetadata = image.GetPropertyItem(ImageUtilities.ExifOrientationTagId);
			var orientation = orientationMetadata.Value[0];

			// Orientation 1 and values outside 1-8 fall through to None.
			if (orientation >= 1 && orientation <= 8)
			{
				switch (orientation)
				{
					case 2:
						transform = EncoderValue.TransformFlipHorizontal;
						return RequiredTransformResult.SimpleTransform;
					case 3:
						transform = EncoderValue.TransformRotate180;
						return RequiredTransformResult.SimpleTransform;
					// 4, 5 and 7 need a flip combined with a rotation or a vertical flip, which
					// the single transform value here does not express, so the caller turns them
					// with RotateFlip instead.
					case 4:
						return RequiredTransformResult.ComplexTransform;
					case 5:
						return RequiredTransformResult.ComplexTransform;
					case 6:
						transform = EncoderValue.TransformRotate90;
						return RequiredTransformResult.SimpleTransform;
					case 7:
						return RequiredTransformResult.ComplexTransform;
					case 8:
						transform = EncoderValue.TransformRotate270;
						return RequiredTransformResult.SimpleTransform;
				}
			}

			return RequiredTransformResult.None;
		}
	}
}
