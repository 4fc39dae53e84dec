/*
 * Turns image options into a deferred image writer. It loads the capture and decides whether it is
 * available; in connect-syncing mode that uses a stored status, filled in lazily from scan data
 * record existence when missing. It then renders the scan data record with measurement annotations
 * at the requested or native size, optionally letterboxed. The bitmap is wrapped in an
 * ImageResponse whose FileGenerator encodes JPEG or PNG. GetImage writes the default width and
 * height back into the caller's options.
 */
using System;
using System.Drawing;
using System.IO;
using log4net;
using Silhouette.Api.Config;
using Silhouette.Api.Reports;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Shared.Settings;
using Silhouette.Utilities;
using Galtetec.Compression;

namespace Silhouette.Api.Image
{
    public class ImageExporter : IImageExporter
    {
        /// <summary>
        /// Records images whose scan data could not be loaded.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageExporter));
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly IAssessmentReportNameService reportNameService;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IImageCaptureStatusRepository imageCaptureStatusRepository;
        private readonly IApplicationSettings applicationSettings;
        private readonly IScanDataRecordRepository scanDataRecordRepository;

        public ImageExporter(IScanDataRecordRepository scanDataRecordRepository, IMeasurementCalculator measurementCalculator, IAssessmentReportNameService reportNameService,
            IImageCaptureRepository imageCaptureRepository, IImageCaptureStatusRepository imageCaptureStatusRepository, IApplicationSettings applicationSettings)
        {
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.reportNameService = reportNameService ?? throw new ArgumentNullException(nameof(reportNameService));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.imageCaptureStatusRepository = imageCaptureStatusRepository ?? throw new ArgumentNullException(nameof(imageCaptureStatusRepository));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));

        }

        /// <summary>
        ///     Exports an image and returns an image response
        /// </summary>
        /// <param name="imageOptions">Criteria for the produced image</param>
        /// <returns>Result containing an image response that writes the exported image, or the capture state when the image is unavailable</returns>
        public ExportImageResult ExportImage(ImageOptions imageOptions)
        {
            if (imageOptions == null)
            {
                throw new ArgumentNullException(nameof(imageOptions));
            }

            // The controller checks Id itself first; direct callers get this exception instead.
            if (!imageOptions.Id.HasValue)
            {
                throw new ArgumentException("An image id is required", nameof(ImageOptions.Id));
            }

            var imageCapture = imageCaptureRepository.Get(imageOptions.Id.Value, false);
            if (imageCapture == null)
            {
                return new ExportImageResult(ImageCaptureState.NotFound);
            }

            // Outside connect-syncing mode the status repository is never consulted, so every
            // capture found is treated as valid.
            ImageCaptureState state = ImageCaptureState.Valid;

            if (applicationSettings.ApplicationMode == SilhouetteApplication.SilhouetteConnectSyncing)
            {
                var storedState = imageCaptureStatusRepository.GetImageCaptureState(imageCapture.Id);
                if (!storedState.HasValue)
                {
                    // lazy check to see if file exists. We should have a status written for legacy scdrs
                    var exists = scanDataRecordRepository.Exists(imageCapture.Id);
                    // Missing status is derived from whether a scan data record exists and then
                    // stored, so later requests take the stored-state branch and skip the
                    // existence check.
                    state = exists ? ImageCaptureState.Valid : ImageCaptureState.NotYetUploaded;
                    imageCaptureStatusRepository.SetImageCaptureState(imageCapture.Id, state);
                }
                else
                {
                    state = storedState.Value;
                }
            }

            if (state != ImageCaptureState.Valid)
            {
                return new ExportImageResult(state);
            }

            // Null here means no scan data record was loaded for the capture.
            var image = GetImage(imageOptions, imageCapture);
            if (image == null)
            {
                // unable to load the image - no image, image not found or exception?
                Log.Info($"Image SDR {imageCapture.Id} is not available.");

                // An unloadable image is reported as NotFound, which the controller turns into a
                // 404.
                return new ExportImageResult(ImageCaptureState.NotFound);
            }

            // PNG requires Export to be explicitly true and the organisation setting to be on;
            // Export null or false always yields JPEG.
            var emitPng = imageOptions.Export == true && OrganisationSettings.Instance.ExportImagesInPNGFileFormat;
            var fileExtension = emitPng ? "png" : "jpg";
            var contentType = emitPng ? "image/png" : "image/jpeg";
            string browserFilename = null;
            // A null and a false Export behave the same here: neither produces a download
            // filename.
            if (imageOptions.Export.HasValue)
            {
                if (imageOptions.Export.Value)
                    browserFilename = reportNameService.GenerateFilenameForExportedImage(imageCapture, null, fileExtension, OrganisationSettings.Instance.DateTimeFormatForFilenames);
            }

            // writes the image using the stream callback
            Action<Stream> fileGenerator = stream =>
            {
                // The bitmap is disposed after one write, so the generator can only be used once.
                using (image)
                {
                    // The third argument selects PNG instead of JPEG, matching the content type
                    // chosen above.
                    JPEGUtil.Save(image, stream, emitPng);
                }
            };

            var imageResponse = new ImageResponse
            {
                ContentType = contentType,
                BrowserFilename = browserFilename,
                FileGenerator = fileGenerator
            };

            return new ExportImageResult(imageResponse);
        }

        /// <summary>
        ///     Gets the image annotated with measurements
        /// </summary>
        public Bitmap GetImage(ImageOptions options, ImageCapture imageCapture)
        {
            // The scan data record lives only for this method; a null capture id yields a null
            // record and an early null return.
            using (var scanDataRecord = GetScanDataRecord(imageCapture?.Id))
            {
                if (scanDataRecord == null)
                {
                    return null;
                }

                // Fills missing dimensions from the record's resolution and mutates the caller's
                // options. For example, with Width null and a 640x480 record, Width becomes 640
                // while an explicit Height is kept.
                if (options.Width == null)
                {
                    options.Width = scanDataRecord.Resolution.Width;
                }

                if (options.Height == null)
                {
                    options.Height = scanDataRecord.Resolution.Height;
                }

                var measurements = imageCapture != null
                    ? measurementCalculator.GetImageMeasurements(imageCapture.Id)
                    : null;

                var image = ImageAnnotations.DrawImageWithMeasurements(
                    options.Width.Value, options.Height.Value, measurements, scanDataRecord, options.DrawLasers, options.DrawDetections,
                    options.DrawOutlines, options.DrawRulers ? RulerDrawMode.CentimetersOnly : RulerDrawMode.None, options.DrawAxes);

                // When letterboxing is requested and the drawn size differs from the requested
                // one, the image is centred on a white canvas of the requested size. For example,
                // 800x450 drawn into 800x600 gives x=0, y=(600-450)/2=75, with integer division
                // dropping odd halves.
                if (options.LetterBox == true && (image.Width != options.Width || image.Height != options.Height))
                {
                    var imageNew = new Bitmap(options.Width.Value, options.Height.Value);

                    using (var g = Graphics.FromImage(imageNew))
                    {
                        g.Clear(System.Drawing.Color.White);

                        var x = (imageNew.Width - image.Width) / 2;
                        var y = (imageNew.Height - image.Height) / 2;

                        g.DrawImage(image, x, y);
                    }

                    // The original bitmap is released because only the letterboxed copy is
                    // returned.
                    image.Dispose();
                    image = imageNew;
                }

                return image;
            }
        }

        private IScanDataRecord GetScanDataRecord(Guid? id)
        {
            return id == null ? null : scanDataRecordRepository.Load(id.Value);
        }
    }
}
