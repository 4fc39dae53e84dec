/*
 * Runs DFU boundary detection on a bitmap within a given cropping region and packages the outcome.
 * The bitmap is wrapped as a pixel array and the cropping vectors are set as UV cropping. A single
 * initial processing pass then yields a status, and only some statuses lead to reading a filled
 * outline. Step timings are written to the log through a stopwatch wrapper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using log4net;
using Silhouette.Api.Image.BoundaryDetection.DFU;
using Silhouette.Common.Util;
using Silhouette.Processing;
using Silhouette.Processing.BoundaryDetection;

namespace Silhouette.Api.Image.BoundaryDetection
{
    public sealed class DfuBoundaryDetection : IDfuBoundaryDetection
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DfuBoundaryDetection));

        /// <summary>
        /// All three arguments are required and throw ArgumentNullException when null, before any
        /// processing or timing starts.
        /// </summary>
        public DfuBoundaryDetectionResult Execute(Bitmap bitmap, List<vector> croppingVectors, DFUSettings settings)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            if (croppingVectors == null)
            {
                throw new ArgumentNullException(nameof(croppingVectors));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            List<PointI> outline = new List<PointI>();
            var success = false;

            using (var stopwatch = new StopwatchWrapper("Boundary Detection", Log))
            {
                var pixelArray = new PixelArray(bitmap);
                var dfu = new Silhouette.Processing.BoundaryDetection.DFU(pixelArray, settings);

                dfu.SetCroppingUV(croppingVectors);

                DFUStatus.ProcessingStatus processingStatus = dfu.ProcessInitial();
                stopwatch.LogElapsedTime("Process Initial");

                int statusValue = (int)processingStatus;
                // Only status values 7 through 9 inclusive read the filled outline and count as
                // success. Any other status returns an empty boundary with success false, though
                // its message and status are still returned.
                if (statusValue >= 7 && statusValue <= 9)
                {
                    outline = dfu.GetOutline(Silhouette.Processing.BoundaryDetection.DFU.Outline.Filled);
                    stopwatch.LogElapsedTime("Get Outline");
                    success = true;
                }

                // A null outline from GetOutline becomes an empty point list instead of null.
                List<PointF> results = outline?.ToPointF() ?? new List<PointF>();

                return new DfuBoundaryDetectionResult(
                    results,
                    processingStatus.GetProcessingMessage(),
                    success,
                    processingStatus);
            }
        }
    }
}
