/*
 * Static conversions from image domain objects to API shapes. The collection overload of MapImage
 * maps each outline and ruler and then defers to the array overload. The array overload attaches
 * type-specific data looked up through domain statics: surface-model set progress for SurfaceModel
 * and Volumetric2D images, and mobile 2D data for Mobile2DImageAnalysis and Volumetric2DFidologic
 * images. Outline axes are decoded from stored byte arrays. MapImageToRawImage builds a separate
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Silhouette.Api.Image.Dtos;
using Silhouette.DataAccess;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.M2.Api.Dtos;
using ImageType = Silhouette.Common.Util.ImageType;
using IcPoint = Silhouette.Api.Image.Dtos.IcPoint;

namespace Silhouette.Api.Image
{
    /// <summary>
    ///     Mapper to map a domain model to an ImageDto
    /// </summary>
    public static class ImageMapper
    {
        /// <summary>
        ///     Maps an ImageCapture Domain Object to an API ImageDto
        /// </summary>
        /// <param name="image">The domain object to convert</param>
        /// <param name="outlines">The outlines connected with the image</param>
        /// <param name="rulers">The rulers connected with the image</param>
        /// <returns>A ImageDto representation of the domain object</returns>
        public static ImageDto MapImage(ImageCapture image, OutlineDto[] outlines, RulerDto[] rulers)
        {
            // All three arguments are required; empty arrays are accepted.
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            if (outlines == null)
            {
                throw new ArgumentNullException(nameof(outlines));
            }
            if (rulers == null)
            {
                throw new ArgumentNullException(nameof(rulers));
            }

            // Both stay null for other image types, so a DTO carries at most one of them.
            ImageDto.StructureFromMotionDataDto structureFromMotionData = null;
            Mobile2DImageDataDto image2DData = null;

            if (image.ImageType == ImageType.SurfaceModel || image.ImageType == ImageType.Volumetric2D)
            {
                var set = Silhouette.DataAccess.Domain.SurfaceModelImageSet.GetByMainImage(image.Id);
                if (set == null)
                {
                    // With no set for this main image, a placeholder reports NotSurfaceModeled
                    // with zero counts and uses the image's own id as ImageSetId.
                    structureFromMotionData = new ImageDto.StructureFromMotionDataDto
                    {
                        ImageSetId = image.Id,
                        Status = SurfaceModelImageSetStatus.NotSurfaceModeled,
                        PendingProcessingImageCount = 0,
                        UploadedImageCount = 0
                    };
                }
                else
                {
                    // The surface-modelling result is translated only when a result code is
                    // stored; otherwise it stays null.
                    var reportStatus = set.ProcessResultCode.HasValue ? Silhouette.Api.StructureFromMotion.TaskResultMapper.ToSurfaceModellingResult(set.ProcessResultCode.Value) : (StructureFromMotion.SurfaceModellingResult?)null;
                    structureFromMotionData = new ImageDto.StructureFromMotionDataDto
                    {
                        ImageSetId = set.Id,
                        ImageSetAcceptedByUser = set.AcceptedByUser,
                        Status = set.State,
                        SurfaceModellingResult = reportStatus,
                        PendingProcessingImageCount = 0,
                        UploadedImageCount = 0
                    };

                    // Counts are computed only while the set is Processing; every other state
                    // reports zero for both.
                    if (set.State == SurfaceModelImageSetStatus.Processing)
                    {
                        var version = SurfaceModelVersion.Load(set.SurfaceModelVersionId);
                        int processedImages = SurfaceModelImage.CountBySet(set.Id, SurfaceModelImageStatus.Processed);
                        structureFromMotionData.UploadedImageCount = SurfaceModelImage.CountBySet(set.Id);
                        // Pending is the expected image count minus the processed count, clamped
                        // at zero. For example, 10 expected and 4 processed give 6, and 12
                        // processed give 0.
                        structureFromMotionData.PendingProcessingImageCount =
                            Math.Max(version.ImageCount - processedImages, 0);
                    }
                }
            }
            else if (image.ImageType == ImageType.Mobile2DImageAnalysis || image.ImageType == ImageType.Volumetric2DFidologic)
            {
                // No mobile 2D row leaves Mobile2DImageData null.
                var data = Mobile2DImageData.GetByImageCaptureId(image.Id);
                if (data != null)
                {
                    image2DData = new Mobile2DImageDataDto
                    {
                        Id = data.Id,
                        FiducialTypeId = data.FiducialTypeId,
                        AcceptedByUser = data.AcceptedByUser,
                        ImageCaptureId = data.ImageCaptureId,
                        Status = data.Status
                    };
                }
            }

            // Description, HasLaserDetection and ImageType come from the capture's Format, not the
            // capture itself. The date is converted to a UTC offset time, and State is always
            // Assessment.
            return new ImageDto
            {
                Id = image.Row.id,
                Date = image.Row.date.ToOffsetDateTimeInUtc(),
                Outlines = outlines,
                Rulers = rulers,
                Description = image.Format.Row.description,
                AllowTracing = image.AllowTracing,
                HasLaserDetection = image.Format.Row.hasLaserDetection,
                Width = image.Width,
                Height = image.Height,
                State = AssessmentImageState.Assessment,
                Version = image.Version,
                ImageType = image.Format.ImageType,
                StructureFromMotionData = structureFromMotionData,
                Mobile2DImageData = image2DData
            };
        }

        /// <summary>
        ///     Maps an ImageCapture Domain Object to an API ImageDto
        /// </summary>
        /// <param name="image">The domain object to convert</param>
        /// <param name="outlines">The outlines connected with the image</param>
        /// <param name="rulers">The rulers connected with the image</param>
        /// <returns>A ImageDto representation of the domain object</returns>
        public static ImageDto MapImage(ImageCapture image, IReadOnlyCollection<Outline> outlines, IReadOnlyCollection<Ruler> rulers)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            if (outlines == null)
            {
                throw new ArgumentNullException(nameof(outlines));
            }
            if (rulers == null)
            {
                throw new ArgumentNullException(nameof(rulers));
            }

            // Element order is kept. MapOutline and MapRuler throw on any null element, so one
            // null entry fails the whole mapping.
            var dtOutlines = outlines.Select(MapOutline).ToArray();
            var dtRulers = rulers.Select(MapRuler).ToArray();

            return MapImage(image, dtOutlines, dtRulers);
        }

        /// <summary>
        ///     Maps a ruler domain object to an API Representation of a ruler
        /// </summary>
        /// <param name="ruler">The domain object to convert</param>
        /// <returns>The API representation of the ruler</returns>
        public static RulerDto MapRuler(Ruler ruler)
        {
            if (ruler == null)
            {
                throw new ArgumentNullException(nameof(ruler));
            }

            // Endpoints are wrapped as IcPoint, and the length is the value stored on the row.
            return new RulerDto
            {
                Id = ruler.Id,
                Start = new IcPoint(ruler.Point1),
                End = new IcPoint(ruler.Point2),
                Length = ruler.Row.length
            };
        }

        /// <summary>
        ///     Maps an outline domain object to an API representation of an outline
        /// </summary>
        /// <param name="outline">The domain object to convert</param>
        /// <returns>The API representation of the outline</returns>
        public static OutlineDto MapOutline(Outline outline)
        {
            if (outline == null)
            {
                throw new ArgumentNullException(nameof(outline));
            }

            // Either axis is null when its length or encoded location is missing or does not
            // decode to two points.
            var length = CreateAxisDto(outline.Row.lengthAxis_length, outline.Row.lengthAxis_location);
            var width = CreateAxisDto(outline.Row.widthAxis_length, outline.Row.widthAxis_location);

            // The concrete type returned is OutlineWithMeasurementsDto, carrying area, depths,
            // volume, perimeter and axes alongside the points.
            return new OutlineWithMeasurementsDto
            {
                Id = outline.Id,
                Points = outline.Points.ToIcPoint().ToArray(),
                Area = outline.Row.area,
                IsIsland = outline.Row.island,
                MaxDepth = outline.Row.maxDepth,
                MeanDepth = outline.Row.avgDepth,
                Volume = outline.Row.volume,
                Perimeter = outline.Row.perimeter,
                Length = length,
                Width = width,
                AxisExtentMethod = outline.Row.axisExtentMethod.HasValue ? (Galtetec.Geometry.polygon.ExtentMethod)outline.Row.axisExtentMethod : (Galtetec.Geometry.polygon.ExtentMethod?)null
            };
        }

        public static RawImageViewModel MapImageToRawImage(ImageCapture image)
        {
            // Fields are passed positionally into the view model constructor, with string.Empty in
            // the fourth position.
            var vm = new RawImageViewModel(
                image.Id,
                image.PatientId,
                image.CapturedByStaffUserId,
                string.Empty,
                image.Date,
                image.AllowTracing,
                image.HasLaserDetection,
                image.Description,
                image.Version,
                image.Width,
                image.Height,
                image.ImageType);

            return vm;
        }

        private static AxisDto CreateAxisDto(double? length, byte[] encodedPoints)
        {
            if (!length.HasValue || encodedPoints == null)
            {
                return null;
            }
            // Decodes the stored byte array into a point list.
            var points = Converter.GetFloat_01_PointListFromByteArray(encodedPoints);

            // An axis needs exactly two endpoints; any other count yields no axis.
            if (points.Count != 2)
            {
                return null;
            }
            // End is taken from the first decoded point and Start from the second.
            return new AxisDto
            {
                End = new IcPoint(points[0]),
                Start = new IcPoint(points[1]),
                Length = length.Value
            };
        }
    }
}
