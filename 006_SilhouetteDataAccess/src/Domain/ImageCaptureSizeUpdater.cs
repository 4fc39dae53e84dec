/*
 * Fills in an image capture's missing width and height from its scan data record, saving with
 * audit logging when that changed the row. When the record cannot be loaded, either because the
 * repository returns null or because it throws, the updater either zeroes both dimensions and
 * saves, or only logs, as chosen at construction.
 */
using log4net;
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.DataAccess.Domain
{
    public class ImageCaptureSizeUpdater : IImageCaptureSizeUpdater
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageCaptureSizeUpdater));
        private readonly IScanDataRecordRepository scanDataRecordRepository;
        /// <summary>
        /// Defaults to true. Writing 0 leaves neither dimension null, so AfterLoad stops retrying
        /// on later loads. With false, every load retries the scan data.
        /// </summary>
        private readonly bool setZeroWhenUnableToLoadSdr;

        public ImageCaptureSizeUpdater(IScanDataRecordRepository scanDataRecordRepository, bool setZeroWhenUnableToLoadSdr = true)
        {
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
            this.setZeroWhenUnableToLoadSdr = setZeroWhenUnableToLoadSdr;
        }

        public void EnsureSizeIsSet(ImageCapture imageCapture)
        {
            if (imageCapture == null) throw new ArgumentNullException(nameof(imageCapture));

            IScanDataRecord sdr = LoadSdr(imageCapture.Id);
            if (sdr != null)
            {
                var size = sdr.Resolution;
                imageCapture.Row.height = size.Height;
                imageCapture.Row.width = size.Width;

                // Skips the save when the resolved size already matches the snapshot.
                if (imageCapture.IsDirty)
                {
                    imageCapture.Save(true);
                }
            }
            else if (setZeroWhenUnableToLoadSdr)
            {
                Log.Error($"Error when trying to load image {imageCapture.Id}. Setting size to zero.");
                imageCapture.Row.height = 0;
                imageCapture.Row.width = 0;

                if (imageCapture.IsDirty)
                {
                    imageCapture.Save(true);
                }
            }
            else
            {
                Log.Error($"Error when trying to load image {imageCapture.Id}. Size not set.");
            }
        }

        private IScanDataRecord LoadSdr(Guid imageCaptureId)
        {
            try
            {
                // Any exception is logged and treated like a missing record, so loading an image
                // capture does not fail here.
                return scanDataRecordRepository.Load(imageCaptureId);
            }
            catch (Exception e)
            {
                Log.Error("Error loading SDR", e);
                return null;
            }
        }
    }
}
