/*
 * Turns an image id into a measurement model chosen by the stored image's format. Star and
 * LitePlus images are built from SDR records loaded from the repository, and each of those records
 * is kept so that Dispose can release it. Structure-for-motion images need a successful image set
 * whose stored JSON camera and point cloud are deserialised, plus tuning values from
 * configuration. Scaled mobile images need confirmed Mobile2D data with a positive scale. Missing
 * or unmeasurable data is logged and yields null, while an unknown format or bad JSON throws.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Silhouette.Api.Admin.Configuration;
using static Silhouette.DataAccess.ConfigurationConstants;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.Camera;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Processing.SurfaceModelling;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Creates IScanDataModel instances for measurement based on an image
    /// </summary>
    public sealed class MeasurementModelFactory : IMeasurementModelFactory, IDisposable
    {
        /// <summary>
        /// Shared by the static helpers, which log before rethrowing deserialisation failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(MeasurementModelFactory));

        private readonly IScanDataRecordRepository sdrRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly ISurfaceModelImageSetRepository surfaceModelImageSetRepository;
        private readonly IMobile2DImageDataRepository mobile2DImageDataRepository;
        private readonly IConfigurationRepository configurationRepository;

        // Identifies all files that were loaded for measuring, as they need to be disposed
        private readonly List<IScanDataRecord> sdrFiles = new List<IScanDataRecord>();

        /// <summary>
        /// Initialises a new instance of the MeasurementModelFactory class
        /// </summary>
        /// <param name="sdrRepository">The repository used to retrieve SDR files</param>
        /// <param name="imageCaptureRepository">The repository used to retrieve ImageCaptures</param>
        /// <param name="surfaceModelImageSetRepository">The repository used to retrieve ImageSet for 3D images</param>
        /// <param name="mobile2DImageDataRepository">The repository used to retrieve Mobile2DImageData for mobile2D measurements</param>
        /// <param name="configurationRepository">The repository used to retrieve configured values</param>
        public MeasurementModelFactory(
            IScanDataRecordRepository sdrRepository,
            IImageCaptureRepository imageCaptureRepository,
            ISurfaceModelImageSetRepository surfaceModelImageSetRepository,
            IMobile2DImageDataRepository mobile2DImageDataRepository,
            IConfigurationRepository configurationRepository)
        {
            this.sdrRepository = sdrRepository ?? throw new ArgumentNullException(nameof(sdrRepository));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.surfaceModelImageSetRepository = surfaceModelImageSetRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageSetRepository));
            this.mobile2DImageDataRepository = mobile2DImageDataRepository ?? throw new ArgumentNullException(nameof(mobile2DImageDataRepository));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        /// <inheritdoc />
        public IScanDataModel GetMeasurementModel(Guid imageId)
        {
            // Returns null when no capture exists, which callers such as MeasurementService report
            // as an unmeasurable image.
            var imageCapture = imageCaptureRepository.Get(imageId, false);
            if (imageCapture == null)
            {
                return null;
            }

            // Lite and Jpeg are recognised but rejected with a log entry and null. Any type not
            // listed here throws ArgumentOutOfRangeException.
            var imageType = imageCapture.Format.ImageType;
            switch (imageType)
            {
                case ImageType.Star:
                {
                    return CreateStarSdrModel(imageId);
                }
                case ImageType.Lite:
                {
                    Log.Error("Lite images cannot be measured");
                    return null;
                }
                case ImageType.LitePlus:
                {
                    return CreateLitePlusModel(imageId);
                }
                case ImageType.Jpeg:
                {
                    Log.Error("Jpeg images cannot be measured");
                    return null;
                }
                case ImageType.StructureForMotionMobileLite:
                case ImageType.StructureForMotionMobile:
                {
                    return CreateStructureForMotionModel(imageId);
                }
                case ImageType.ScaledMobileLite:
                case ImageType.ScaledMobileLitePlus:
                {
                    // The scaled model only needs the pixel size stored on the capture plus the
                    // scale held in the Mobile2D data.
                    return CreateScaledImageModel(imageId, imageCapture.Width, imageCapture.Height);
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Frees any resources loaded for measuring
        /// </summary>
        public void Dispose()
        {
            // We only need to dispose SDR files as they contain images
            foreach (var sdr in sdrFiles)
            {
                // Releases SDRs in load order. Models built from these records were created by
                // this factory, so the factory should be disposed only after measuring is
                // finished.
                sdr.Dispose();
            }
        }

        /// <summary>
        /// Three lookups run in order (image set, success state, matching results), and a failure
        /// at any step returns null with a log entry.
        /// </summary>
        private IScanDataModel CreateStructureForMotionModel(Guid imageId)
        {
            var surfaceModelImageSet = surfaceModelImageSetRepository.GetByMainImage(imageId);
            if (surfaceModelImageSet == null)
            {
                Log.ErrorFormat("Unable to find ImageSet for image '{0}'", imageId);
                return null;
            }

            if (surfaceModelImageSet.State != SurfaceModelImageSetStatus.Success)
            {
                Log.ErrorFormat("ImageSet ({0}) cannot be measured as it is in state {1}",
                    surfaceModelImageSet.Id, surfaceModelImageSet.State);
                return null;
            }

            var results = surfaceModelImageSetRepository.GetMatchingResults(surfaceModelImageSet.Id);
            if (results == null)
            {
                Log.ErrorFormat("Unable to find results for image set '{0}'",
                    surfaceModelImageSet.Id);
                return null;
            }

            // Unlike the lookups above, a deserialisation failure here throws instead of returning
            // null.
            var cameraParameters = GetCameraParametersResults(results);
            var pointCloud = GetPointCloudFromResults(results);
            var parameters = GetModelParameters();

            return new CapSurfaceModel(cameraParameters, pointCloud, parameters);
        }

        /// <summary>
        /// Rejects missing data, a null or non-positive scale, or any status other than Confirmed,
        /// in that order.
        /// </summary>
        private IScanDataModel CreateScaledImageModel(Guid imageId, int imageWidth, int imageHeight)
        {
            var mobile2DImageData = mobile2DImageDataRepository.GetByImageCaptureId(imageId);
            if (mobile2DImageData == null)
            {
                Log.ErrorFormat("Unable to find Mobile2D Image Data for image '{0}'", imageId);
                return null;
            }

            if (mobile2DImageData.ImageScale == null || mobile2DImageData.ImageScale <= 0)
            {
                Log.ErrorFormat("Invalid scale for image '{0}'", imageId);
                return null;
            }

            if (mobile2DImageData.Status != Mobile2DImageStatus.Confirmed)
            {
                Log.ErrorFormat("Image '{0}' cannot be measured as it is in state {1}",
                    imageId, mobile2DImageData.Status);
                return null;
            }

            var imageSize = new System.Drawing.Size(width: imageWidth, height: imageHeight);
            // Safe to read Value here because a null scale was already rejected above.
            var scale = mobile2DImageData.ImageScale.Value;

            return new ScaledImageModel(imageSize, scale);
        }

        private CapSurfaceModelParameters GetModelParameters()
        {
            // All nine settings come from the Mobile3DMeasurements group. Each is read as a
            // nullable type, so a setting can be left without a value.
            var configurations = configurationRepository.GetGroup(ConfigurationGroup.Mobile3DMeasurements);

            var parameters = new CapSurfaceModelParameters
            {
                OutlineOutsideKeepRadiusPixels = configurations.GetConfigurationValue<double?>("3d-mobile.measurement-parameters.outline-outside-keep-radius-pixels"),
                OutlineOutsideMaxPoints = configurations.GetConfigurationValue<int?>("3d-mobile.measurement-parameters.outline-outside-max-points"),
                OutlineResampleMaxSpacingPixels = configurations.GetConfigurationValue<double?>("3d-mobile.measurement-parameters.outline-outside-resample-maxspacing-pixels"),
                OutlineContextInsideMaxPoints = configurations.GetConfigurationValue<int?>("3d-mobile.measurement-parameters.outline-context-inside-max-points"),
                RulerOutsideKeepRadiusPixels = configurations.GetConfigurationValue<double?>("3d-mobile.measurement-parameters.ruler-outside-keep-radius-pixels"),
                RulerOutsideMaxPoints = configurations.GetConfigurationValue<int?>("3d-mobile.measurement-parameters.ruler-outside-max-points"),
                Measurement1DResampleMaxSpacingMM = configurations.GetConfigurationValue<double?>("3d-mobile.measurement-parameters.measurement-1d-resample-max-spacing-mm"),
                MaxDepthPercentile = configurations.GetConfigurationValue<double?>("3d-mobile.measurement-parameters.max-depth-percentile"),
                MaxDepthIgnoreCount = configurations.GetConfigurationValue<int?>("3d-mobile.measurement-parameters.max-depth-ignore-count")
            };

            return parameters;
        }

        private static Pointcloud GetPointCloudFromResults(SurfaceModelMatchingResults results)
        {
            try
            {
                // results.PointCloud holds JSON that is deserialised into a DTO and then wrapped
                // in a Pointcloud.
                var serialisedDto = JsonConvert.DeserializeObject<PointcloudDto>(results.PointCloud);
                var pointCloud = new Pointcloud(serialisedDto);
                return pointCloud;
            }
            catch (JsonException)
            {
                Log.ErrorFormat("Failed to deserialize the Pointcloud for SurfaceModelMatchingResults '{0}'", results.Id);
                // A bare throw keeps the original stack trace. Only JsonException is logged, and
                // other exceptions pass through unlogged.
                throw;
            }
        }

        private static CameraParameters GetCameraParametersResults(SurfaceModelMatchingResults results)
        {
            try
            {
                // Same pattern as the point cloud, reading the JSON in results.Camera.
                var serialisedDto = JsonConvert.DeserializeObject<CameraParametersDto>(results.Camera);
                var camera = new CameraParameters(serialisedDto);
                return camera;
            }
            catch (JsonException)
            {
                Log.ErrorFormat("Failed to deserialize the CameraParameters for SurfaceModelMatchingResults '{0}'", results.Id);
                throw;
            }
        }

        private IScanDataModel CreateStarSdrModel(Guid imageId)
        {
            var sdr = LoadSdrFile(imageId);
            // Only SDR_ImageWithLaserDetections records can build a spline surface model.
            if (sdr is SDR_ImageWithLaserDetections starSdr)
            {
                return new SplineSurfaceModel(starSdr);
            }

            // A null SDR was already logged in LoadSdrFile, so only a wrong type is logged here.
            // That record still stays tracked for disposal.
            if (sdr != null)
            {
                Log.ErrorFormat("SDR file was not a Star SDR. Type: {0}", sdr.GetType());
            }
            return null;
        }

        private IScanDataModel CreateLitePlusModel(Guid imageId)
        {
            // Loaded through LoadSdrFile, so this SDR is recorded for disposal by this
            // factory.
            var sdr = LoadSdrFile(imageId);
            // Any IScanDataRecordLite implementation is accepted.
            if (sdr is IScanDataRecordLite litePlusSdr)
            {
                return new ScanDataModelLite(litePlusSdr);
            }

            if (sdr != null)
            {
                Log.ErrorFormat("SDR file was not a Lite/Lite+. Type: {0}", sdr.GetType());
            }
            return null;
        }

        private IScanDataRecord LoadSdrFile(Guid imageId)
        {
            var sdr = sdrRepository.Load(imageId);
            if (sdr == null)
            {
                Log.ErrorFormat("SDR file is missing for image {0}", imageId);
            }
            else
            {
                // Only non-null records are tracked, so Dispose never sees null.
                sdrFiles.Add(sdr); // Being a rehydration class, we know we need to dispose this instance
            }
            return sdr;
        }
    }
}
