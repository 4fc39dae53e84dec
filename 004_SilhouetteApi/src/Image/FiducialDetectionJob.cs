using System;
using Silhouette.Processing.ImageProcessing;
using log4net;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Background job that locates a fiducial in an image,
    /// and updates the state accordingly.
    /// </summary>
    public class FiducialDetectionJob : IFiducialDetectionJob
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(FiducialDetectionJob));

        private readonly IClientNotification clientNotification;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IMobile2DImageDataRepository mobile2DImageDataRepository;
        private readonly IScanDataRecordRepository scanDataRecordRepository;
        private readonly IFiducialTypeRepository fiducialTypeRepository;
        private readonly IFiducialProcessingService fiducialProcessingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="FiducialDetectionJob"/> class.
        /// </summary>
        /// <param name="clientNotification">
        ///     An <see cref="IClientNotification"/> used to notify client applications of progress.
        /// </param>
        /// <param name="scanDataRecordRepository">
        ///     A repository to load original image data.
        /// </param>
        /// <param name="fiducialTypeRepository">
        ///     A repository that provides information about the image fiducial that is currently in use.
        /// </param>
        /// <param name="fiducialProcessingService">An <see cref="FiducialProcessingService"/> to detect the image fiducial.
        /// <exception cref="ArgumentNullException">
        /// <list type="bullet">
        ///     <item>
        ///         <description><paramref name="clientNotification"/> is null.</description>
        ///     </item>
        ///     <item>
        ///         <description><paramref name="scanDataRecordRepository"/> is null.</description>
        ///     </item>
        ///     <item>
        ///         <description><paramref name="fiducialTypeRepository"/> is null.</description>
        ///     </item>
        ///     <item>
        ///         <description><paramref name="fiducialProcessingService"/> is null.</description>
        ///     </item>
        ///     <item>
        ///         <description><paramref name="imageCaptureRepository"/> is null.</description>
        ///     </item>
        ///     <item>
        ///         <description><paramref name="mobile2DImageDataRepository"/> is null.</description>
        ///     </item>
        /// </list>
        /// </exception>
        /// </param>
        public FiducialDetectionJob(
            IClientNotification clientNotification,
            IScanDataRecordRepository scanDataRecordRepository,
            IFiducialTypeRepository fiducialTypeRepository,
            IFiducialProcessingService fiducialProcessingService,
            IImageCaptureRepository imageCaptureRepository,
            IMobile2DImageDataRepository mobile2DImageDataRepository)
        {
            this.clientNotification = clientNotification ?? throw new ArgumentNullException(nameof(clientNotification));
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
            this.fiducialTypeRepository = fiducialTypeRepository ?? throw new ArgumentNullException(nameof(fiducialTypeRepository));
            this.fiducialProcessingService = fiducialProcessingService ?? throw new ArgumentNullException(nameof(fiducialProcessingService));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.mobile2DImageDataRepository = mobile2DImageDataRepository ?? throw new ArgumentNullException(nameof(mobile2DImageDataRepository));
        }

        /// <summary>
        /// Locates the fiducial in an image and updates it.
        /// </summary>
        /// <param name="imageCaptureId">Id of the image that will be updated.</param>
        public void DetectFiducial(Guid imageCaptureId)
        {
            // Runs as a background job, so progress and failures are reported through the log and
            // client notifications, not a return value.
            Log.Info($"Starting fiducial detection for image {imageCaptureId}.");

            var imageCapture = this.imageCaptureRepository.Get(imageCaptureId);
            var mobile2DImageData = this.mobile2DImageDataRepository.GetByImageCaptureId(imageCaptureId);

            // This first read is not locked; a cancel arriving during detection is caught again
            // after the locked reload below.
            if (mobile2DImageData.Status == Mobile2DImageStatus.Cancelled)
            {
                Log.Info($"Image has been cancelled. Skipping fiducial detection. imageCaptureId: {imageCaptureId}.");
                return;
            }
            
            // Detect fiducial
            var fiducial = this.DetectFiducial(imageCapture);
            // A zero or negative major axis would make the scale division invalid, so it counts as
            // not detected.
            var fiducialDetected = fiducial != null && fiducial.Valid && fiducial.MajorAxis > 0.0f;

            // Update image state
            using (var transaction = new DatabaseTransaction())
            {
                // Reloading under an exclusive lock inside the transaction keeps a concurrent
                // cancel or update from interleaving with this write.
                mobile2DImageData = this.mobile2DImageDataRepository.GetWithExclusiveLock(mobile2DImageData.Id);
                var fiducialType = this.fiducialTypeRepository.Get(mobile2DImageData.FiducialTypeId);

                if (fiducialDetected && mobile2DImageData.Status != Mobile2DImageStatus.Cancelled)
                {
                    // Scale is the known fiducial diameter over its measured size in pixels, e.g.
                    // a 20 diameter over a 400 pixel major axis gives 0.05 per pixel.
                    mobile2DImageData.ImageScale = (double)fiducialType.Diameter / fiducial.MajorAxis;
                    mobile2DImageData.Status = Mobile2DImageStatus.Completed;
                    mobile2DImageData.Save();
                    var detectedFiducial = DetectedFiducial.CreateNew(imageCaptureId, fiducial);
                    detectedFiducial.Save();
                    
                    // Reloaded inside the transaction so that the traceable flag is set on the
                    // current row.
                    imageCapture = this.imageCaptureRepository.Get(imageCaptureId);
                    if (imageCapture != null)
                    {
                        imageCapture.Row.isTraceable = true;
                        imageCapture.Save();
                    }
                }
                else if (mobile2DImageData.Status != Mobile2DImageStatus.Cancelled)
                {
                    Log.Info($"Fiducial detection failed for image {imageCaptureId}.");
                    mobile2DImageData.Status = Mobile2DImageStatus.InvalidFiducial;
                    mobile2DImageData.Save();
                }

                transaction.Commit();
            }

            // Clients are notified only after commit, so they never see a result that was rolled
            // back.
            if (imageCapture != null)
            {
                if (fiducialDetected)
                {
                    Log.Info($"Fiducial detection completed successfully. imageCaptureId: {imageCaptureId}.");
                    this.clientNotification.ImageFiducialDetectionComplete(imageCapture.PatientId, imageCaptureId, mobile2DImageData.Id, StructureFromMotion.FiducialDetectionResult.Success, mobile2DImageData.AcceptedByUser);
                }
                else
                {
                    this.clientNotification.ImageFiducialDetectionComplete(imageCapture.PatientId, imageCaptureId, mobile2DImageData.Id, StructureFromMotion.FiducialDetectionResult.FiducialNotDetected, mobile2DImageData.AcceptedByUser);
                }
                
            }
        }

        private Fiducial DetectFiducial(ImageCapture imageCapture)
        {
            using (var image = this.GetImageAsBitmap(imageCapture))
            {
                return this.fiducialProcessingService.DetectFiducial(image);
            }
        }

        /// <summary>
        /// The image is drawn at the size stored on the capture, so the measured axis is in the
        /// same pixels as that size.
        /// </summary>
        private System.Drawing.Bitmap GetImageAsBitmap(ImageCapture imageCapture)
        {
            // The scan data record is disposed once drawn; the returned bitmap is owned and
            // disposed by the caller.
            using (var scanDataRecord = this.scanDataRecordRepository.Load(imageCapture.Id))
            {
                var drawOptions = new SdrDrawOption
                {
                    Width = imageCapture.Width,
                    Height = imageCapture.Height
                };
                return scanDataRecord.DrawImage(drawOptions);
            }
        }
    }
}
