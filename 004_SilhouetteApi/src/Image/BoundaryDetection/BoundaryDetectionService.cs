/*
 * Runs wound boundary detection for a stored image capture in two ways and records each completed
 * run. DetectBoundaryML takes the highest-versioned encrypted model file from the outline model
 * directory and decrypts it. It renders the capture through the image exporter and lets the ML
 * outline generator find a mask outline. DetectBoundary checks that a client region of interest is
 * a valid polygon, loads the scan data record, draws it at a size capped near five megapixels and
 * hands it to the DFU detector. Both paths convert pixel points to UV coordinates against the size
 * the image was processed at, write an outline detection log entry and build the response through
 * CreateBoundaryDetectionResponse.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Framework;
using System.Drawing;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using log4net;
using NodaTime;
using Silhouette.Api.Image.BoundaryDetection.DFU;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using static Silhouette.DataAccess.ConfigurationConstants;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.BoundaryDetection;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Security.Cryptography;
using Silhouette.Shared;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Image.BoundaryDetection
{
    /// <summary>
    /// Holds only injected collaborators and static configuration, so each call works from the
    /// image id and request it is given.
    /// </summary>
    public class BoundaryDetectionService : IBoundaryDetectionService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BoundaryDetectionService));
        /// <summary>
        /// Glob passed to Directory.GetFiles; for each match, the text between the last underscore
        /// and the last dot is read as the model version.
        /// </summary>
        private static readonly string ModelFilenameFormat = "outline_*.som"; // note that this is a lowercase s

        private readonly IImageExporter imageExporter;
        private readonly IScanDataRecordRepository scanDataRecordRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IDfuBoundaryDetection dfuBoundaryDetection;
        private readonly IOutlineDetectionRepository outlineDetectionRepository;
        private readonly OrganisationSettings organisationSettings;
        private readonly IDirectoryManager directoryManager;
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction rather than failing later in the middle of a request.
        /// </summary>
        public BoundaryDetectionService(
            IDirectoryManager directoryManager,
            IFileSystem fileSystem,
            IImageExporter imageExporter,
            IScanDataRecordRepository scanDataRecordRepository,
            IImageCaptureRepository imageCaptureRepository,
            IDfuBoundaryDetection dfuBoundaryDetection,
            IOutlineDetectionRepository outlineDetectionRepository,
            OrganisationSettings organisationSettings)
        {
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.imageExporter = imageExporter ?? throw new ArgumentNullException(nameof(imageExporter));
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.dfuBoundaryDetection = dfuBoundaryDetection ?? throw new ArgumentNullException(nameof(dfuBoundaryDetection));
            this.outlineDetectionRepository = outlineDetectionRepository ?? throw new ArgumentNullException(nameof(outlineDetectionRepository));
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
        }

        /// <summary>
        /// Returns the model file with the largest positive version. When no file qualifies it
        /// returns the default tuple, a null filename with version 0, which DetectBoundaryML treats
        /// as not found.
        /// </summary>
        private (string filename, int version) GetModelFileDetailsForAutoOutlining()
        {
            var availableOutlineModelFiles = this.fileSystem
                .Directory.GetFiles(this.directoryManager.GetOutlineModelDirectory(), ModelFilenameFormat);

            var files = availableOutlineModelFiles
                .Select(f =>
                {
                    // The glob puts an underscore in every matched filename, so the last
                    // underscore always lies in the filename itself. For example, outline_12.som
                    // gives 12; text that is not an integer gives -1.
                    int versionNumber = int.TryParse(f.Substring(f.LastIndexOf("_") + 1, f.LastIndexOf(".") - f.LastIndexOf("_") - 1), out int parsed) ? parsed : -1;
                    return (filename: f, version: versionNumber);
                })
                .Where(e => e.version > 0).OrderByDescending(e => e.version);

            return files.FirstOrDefault();
        }

        /// <summary>
        /// Runs ML outline detection on the rendered image. A missing image or model gives
        /// NotFound. A model run that does not return MLOutlineStatus_Ok still returns Ok, with
        /// Success false and an empty outline, and is still logged.
        /// </summary>
        public IOperationResult<BoundaryDetectionResponse> DetectBoundaryML(Guid imageId)
        {
            ImageCapture imageCapture = imageCaptureRepository.Get(imageId);
            if (imageCapture == null)
            {
                Log.Error($"Unable to find image: '{imageId}' for boundary detection via Machine Learning");
                return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NotFound, $"Unable to find image '{imageId}'");
            }

            var (fileName, version) = GetModelFileDetailsForAutoOutlining();
            // Version 0 also covers the empty default tuple, so an empty or unusable model
            // directory ends here.
            if (version <= 0)
            {
                Log.Error($"Unable to find model file for boundary detection, image: '{imageId}'");
                return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NotFound, $"Unable to find model file for boundary detection via Machine Learning");
            }

            Log.Info($"Boundary Detection via Machine Learning for image: {imageId} using model version: {version}.");
            var encryptedModelFile = this.fileSystem.File.ReadAllBytes(Path.Combine(directoryManager.GetOutlineModelDirectory(), fileName));
            // The model is stored encrypted; only the decrypted bytes are handed to the generator.
            byte[] decryptedModelFile = ModelEncryption.Decrypt(encryptedModelFile);

            // The rendered bitmap's size is what later defines the pixel-to-UV mapping for this
            // path.
            Bitmap bitmap = imageExporter.GetImage(
                new ImageOptions { Id = imageId },
                imageCapture);

            // Get Model Eval
            MLOutline mlOutlineGenerator = new MLOutline(bitmap, decryptedModelFile, null);

            // Runs the model once; the status decides whether an outline is read and is also
            // stored as the log entry's processing status.
            var modelProcessingStatus = mlOutlineGenerator.GenerateOutline();
            IcPoint[] icPoints = Array.Empty<IcPoint>();

            if (modelProcessingStatus == MLOutlineStatus.ProcessingStatus.MLOutlineStatus_Ok)
            {
                // Expand Contract Mask to find outline of wound
                var mlwoundMaskOutline = mlOutlineGenerator.GetOutline(MLOutline.Outline.Mask);

                // Outline pixels are mapped to UV against the bitmap size, and ToArray
                // materialises them now, before the bitmap is disposed below; a lazy sequence
                // would read the size after disposal.
                icPoints = mlwoundMaskOutline.ToPointF().Select(p => Galtetec.Geometry.vectorUtil.Pixel2UV(p, bitmap.Size)).ToIcPoints()
                        .ToArray();

                Log.Info($"Successfully detected boundary for image: '{imageId}', status: {modelProcessingStatus}");
            }
            else
            {
                Log.Error($"Unable to detect boundary for image: '{imageId}', status: {modelProcessingStatus}");
            }

            // Disposed only after the last use of bitmap.Size.
            bitmap.Dispose();

            // Success and message follow the model status; a successful outline is still
            // re-checked as a polygon inside CreateBoundaryDetectionResponse and may be turned
            // into a failure there.
            var response = CreateBoundaryDetectionResponse(
                modelProcessingStatus == MLOutlineStatus.ProcessingStatus.MLOutlineStatus_Ok,
                modelProcessingStatus != MLOutlineStatus.ProcessingStatus.MLOutlineStatus_Ok ? "Could not detect wound boundary" : string.Empty,
                imageCapture.Id,
                icPoints);

            // ML runs have no region of interest, so null is passed, which
            // CreateOutlineDetectionLogEntry accepts for this method; the model version text is
            // stored where DFU runs store their settings XML.
            CreateOutlineDetectionLogEntry(imageCapture.Id, null, icPoints, (int)modelProcessingStatus, "Model Version: " + version, BoundaryDetectionMethod.MachineLearning);

            return OperationResult<BoundaryDetectionResponse>.Ok(response);
        }

        /// <summary>
        /// Checks request, points and image in that order, and each early exit returns an error
        /// without writing a log entry. A region that is not a usable polygon is not an error: it
        /// returns Ok with Success false and an empty outline.
        /// </summary>
        public IOperationResult<BoundaryDetectionResponse> DetectBoundary(Guid imageId, BoundaryDetectionRequest request)
        {
            if (request == null)
            {
                return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NoData, "A request is required.");
            }

            // A null outline, null points and an empty array all count as missing.
            if (request.Outline?.Points == null || !request.Outline.Points.Any())
            {
                return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NoData, "Cropping points are required.");
            }

            ImageCapture imageCapture = imageCaptureRepository.Get(imageId);
            if (imageCapture == null)
            {
                Log.Warn($"Unable to find image '{imageId}'");
                return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NotFound, $"Unable to find image '{imageId}'");
            }
            // Request points become geometry vectors unchanged and are handed on to the DFU
            // detector as cropping UV coordinates.
            var croppingVectors = request.Outline.Points.Select(point => new vector(point.X, point.Y)).ToList();

            // Needs at least three points that form a polygon without self-intersection; for
            // example, two points fail with the fewer-than-3 message.
            if (!IsOutlineValid(croppingVectors, out string message))
            {
                Log.Warn("The region of interest is invalid. " + message);

                return OperationResult<BoundaryDetectionResponse>.Ok(new BoundaryDetectionResponse
                {
                    Outline = new OutlineDto { Points = new IcPoint[0] },
                    Success = false,
                    ProcessingMessage = "The region of interest is invalid."
                });
            }

            return DetectBoundary(request, imageCapture, croppingVectors);
        }

        /// <summary>
        /// Loads the scan data record for the capture and disposes it on every exit path.
        /// Exceptions from drawing or detection become a NotSuccessful result, and no log entry is
        /// written for them.
        /// </summary>
        private IOperationResult<BoundaryDetectionResponse> DetectBoundary(BoundaryDetectionRequest request, ImageCapture imageCapture, List<vector> croppingVectors)
        {
            using (IScanDataRecord scanDataRecord = scanDataRecordRepository.Load(imageCapture.Id))
            {
                // The null check sits inside the using block because C# allows a null resource
                // there and simply skips disposing it.
                if (scanDataRecord == null)
                {
                    Log.Warn($"Unable to find SDR for image '{imageCapture.Id}'");
                    return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NotFound, $"Unable to find SDR for image '{imageCapture.Id}'");
                }

                // Falls back to default DFU settings when the organisation has none configured, so
                // Execute and SerializeSettings receive a non-null object here.
                DFUSettings dfuSettings = organisationSettings.AutomaticBoundaryDetectionSettings ?? new DFUSettings(); // Safe net, shouldn't ever happen.

                // Use new size or use existing (for backwards compatibility)
                Size size = GetImageSizeToUseInDfuProcessing(scanDataRecord);

                DfuBoundaryDetectionResult dfuResult;
                try
                {
                    // The bitmap is drawn at size, so the boundary comes back in those pixel
                    // coordinates.
                    dfuResult = DetectWoundOutline(size, scanDataRecord, croppingVectors, dfuSettings);
                }
                catch (Exception ex)
                {
                    Log.Error($"An error has occurred while attempting to detect the wound outline for SDR Image Id: '{imageCapture.Id}'", ex);
                    return OperationResult<BoundaryDetectionResponse>.Error(OperationStatus.NotSuccessful, $"An error has occurred while attempting to automatically detect the wound outline.");
                }

                // Converting with the same size the image was drawn at keeps the UV points aligned
                // with the drawn image, even when the record was downscaled.
                IcPoint[] uvPoints = dfuResult.Boundary.Select(pointF => Galtetec.Geometry.vectorUtil.Pixel2UV(pointF, size)).ToIcPoints().ToArray();

                // The client's region of interest is required here, since
                // CreateOutlineDetectionLogEntry throws for a DFU entry without one; the settings
                // in use are stored as XML text.
                CreateOutlineDetectionLogEntry(imageCapture.Id, request.Outline.Points, uvPoints, (int)dfuResult.ProcessingStatus, SerializeSettings(dfuSettings), BoundaryDetectionMethod.DFU);

                BoundaryDetectionResponse response = CreateBoundaryDetectionResponse(
                    dfuResult.Success,
                    dfuResult.ProcessingMessage,
                    imageCapture.Id,
                    uvPoints);

                return OperationResult<BoundaryDetectionResponse>.Ok(response);
            }
        }

        /// <summary>
        /// Builds the response, and for a reported success first re-validates the outline as a
        /// polygon. An outline with fewer than three points, or one that crosses itself, becomes a
        /// failure with an empty outline and a generic message. Unsuccessful inputs pass through
        /// with their own points and message.
        /// </summary>
        private BoundaryDetectionResponse CreateBoundaryDetectionResponse(
            bool success,
            string processingMessage,
            Guid imageCaptureId,
            IcPoint[] uvPoints)
        {
            if (success)
            {
                if (!IsOutlineValid(uvPoints.Select(point => new vector(point.X,point.Y)).ToList(), out string message))
                {
                    Log.Warn($"The outline generated from automatic boundary detection is invalid for image '{imageCaptureId}'. {message}");

                    return new BoundaryDetectionResponse
                    {
                        Outline = new OutlineDto {Points = new IcPoint[0]},
                        Success = false,
                        ProcessingMessage = "Unable to automatically detect the wound boundary."
                    };
                }
            }

            return new BoundaryDetectionResponse
                {
                    Success = success,
                    Outline = new OutlineDto { Points = uvPoints },
                    ProcessingMessage = processingMessage
                };
        }

        /// <summary>
        /// Draws the scan data record at the given size with both laser options off, then runs DFU
        /// on that bitmap; the bitmap is disposed once Execute returns or throws.
        /// </summary>
        private DfuBoundaryDetectionResult DetectWoundOutline(Size size, IScanDataRecord sdr, List<vector> croppingVectors, DFUSettings settings)
        {
            var drawOption = new SdrDrawOption
            {
                Height = size.Height,
                Width = size.Width,
                Laser = false,
                LaserDetection = false
            };
            
            using (Bitmap bitmap = sdr.DrawImage(drawOption))
            {
                return dfuBoundaryDetection.Execute(bitmap, croppingVectors, settings);

            }
        }

        /// <summary>
        /// Converts the region of interest and detected outline to bytes and stores them with the
        /// status and settings text. The region of interest is read only for DFU entries; for any
        /// other method it is ignored and stored as null.
        /// </summary>
        private void CreateOutlineDetectionLogEntry(
            Guid imageCaptureId,
            IEnumerable<IcPoint> regionOfInterest,
            IEnumerable<IcPoint> automaticDetectionOutline,
            int processingStatus,
            string settings, BoundaryDetectionMethod boundaryDetectionMethod)
        {
            byte[] regionOfInterestBytes = null;
            if (boundaryDetectionMethod == BoundaryDetectionMethod.DFU)
            {
                // Throws before anything reaches the repository, so a DFU call without a region of
                // interest leaves no log entry.
                if (regionOfInterest == null) throw new ArgumentNullException(nameof(regionOfInterest));
                regionOfInterestBytes = Silhouette.DataAccess.Converter.GetBytesFromFloatPointList(regionOfInterest.ToPointF());
            }

            // The detected outline is converted for every method, so a null outline is not
            // accepted here.
            byte[] automaticDetectionOutlineBytes = Silhouette.DataAccess.Converter.GetBytesFromFloatPointList(automaticDetectionOutline.ToPointF());

            int processingStatusDatabaseValue = processingStatus;

            this.outlineDetectionRepository.CreateOutlineDetectionLogEntry(imageCaptureId, regionOfInterestBytes, automaticDetectionOutlineBytes, processingStatusDatabaseValue, settings, boundaryDetectionMethod);
        }

        /// <summary>
        /// Turns the settings object into XML text through XmlSerializer, for storage in the log
        /// entry's settings field.
        /// </summary>
        private string SerializeSettings<T>(T settings)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter))
                {
                    serializer.Serialize(xmlWriter, settings);
                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Checks, in order, for at least three vectors, a polygon that can be built, and no
        /// self-intersection. Any exception from building or testing the polygon is caught and
        /// returned as false with its message, so callers never see it.
        /// </summary>
        private static bool IsOutlineValid(IReadOnlyCollection<vector> vectors, out string message)
        {
            if (vectors.Count < 3)
            {
                message = "The outline contains less than 3 vectors.";
                return false;
            }

            try
            {
                var polygon = new polygon(vectors);

                if (polygon.SelfIntersecting)
                {
                    message = "The outline is self intersecting.";
                    return false;
                }

                message = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                message = $"Unable to construct a polygon from the outline. {e.Message}";
                return false;
            }
        }

        /// <summary>
        /// Defines the appropriate size of the image to base DFU processing on - maintains legacy behaviour used in the legacy app.
        /// </summary>
        /// <param name="sdr">When available this should reflect the image dimensions from the current iteration of the app.</param>
        private System.Drawing.Size GetImageSizeToUseInDfuProcessing(IScanDataRecord sdr)
        {
            // Starts from the record's own resolution; records at or below 5038848 pixels keep it
            // unchanged.
            int height = sdr.Resolution.Height;
            int width = sdr.Resolution.Width;
            // For example, 4032 by 3024 is 12192768 pixels, above the limit, so it is resized;
            // exactly 2592 by 1944 equals the limit and is not.
            bool resizeImage = height * width > 5038848; // This figure is derived from 2592 * 1944 which was the pixel size of 5 megapixel iPad sensor.

            if (resizeImage)
            {
                // Resize while retaining aspect ratio
                if (height > width)
                {
                    // The longer side becomes 2592 and the shorter is scaled by the aspect ratio
                    // and truncated: height 4032 and width 3024 give height 2592 and width 1944.
                    const int resizedMaxSide = 2592; // This figure is derived from 2592 * 1944 which was the pixel size of 5 megapixel iPad sensor.
                    double resizedMinSide = resizedMaxSide * ((double)width / (double)height);
                    height = resizedMaxSide;
                    width = (int)Math.Truncate(resizedMinSide);
                }
                else
                {
                    // Covers landscape and square images: width 4032 and height 3024 give width
                    // 2592 and height 1944, while a square image over the limit becomes 2592 by
                    // 2592.
                    const int resizedMaxSide = 2592;
                    double resizedMinSide = resizedMaxSide * ((double)height / (double)width);
                    width = resizedMaxSide;
                    height = (int)Math.Truncate(resizedMinSide);
                }

                Log.Debug($"SDR '{sdr.Id}' was resized from {sdr.Resolution.Height} * {sdr.Resolution.Width} to {height} * {width} because it is larger than 5038848 total pixels.");
            }

            // Size takes width first, so the arguments run width, then height.
            return new System.Drawing.Size(width, height);
        }
    }
}
