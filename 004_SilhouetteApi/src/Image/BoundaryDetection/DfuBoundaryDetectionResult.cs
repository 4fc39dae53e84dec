using System.Collections.Generic;
using System.Drawing;
using Silhouette.Processing.BoundaryDetection;

namespace Silhouette.Api.Image.BoundaryDetection
{
    /// <summary>
    ///     Analysis result from dfu wound detection process.
    /// </summary>
    public class DfuBoundaryDetectionResult
    {
        /// <summary>
        ///     Whether the boundary detection was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        ///     The wound boundary.
        /// </summary>
        public IReadOnlyList<PointF> Boundary { get; }

        /// <summary>
        ///     A message from the processing process.
        /// </summary>
        public string ProcessingMessage { get; }

        /// <summary>
        /// Outcome code from the processing library; GetProcessingMessage maps it to the text shown
        /// to the user.
        /// </summary>
        public DFUStatus.ProcessingStatus ProcessingStatus { get; }

        public DfuBoundaryDetectionResult(
            IReadOnlyList<PointF> boundary,
            string processingMessage,
            bool success,
            DFUStatus.ProcessingStatus processingStatus)
        {
            // Values are stored as given; a null or empty boundary is not rejected here.
            Boundary = boundary;
            ProcessingMessage = processingMessage;
            Success = success;
            ProcessingStatus = processingStatus;
        }
    }
}
