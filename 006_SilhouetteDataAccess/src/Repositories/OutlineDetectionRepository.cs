namespace Silhouette.DataAccess.Repositories
{
    using System;

    using Silhouette.DataAccess.Domain;

    /// <summary>
    /// Outline Detection repository. Logs auto detected outlines.
    /// </summary>
    public class OutlineDetectionRepository : IOutlineDetectionRepository
    {
        /// <summary>
        /// Creates a new outline detection log entry.
        /// </summary>
        /// <param name="imageCaptureId">
        /// The image capture ID.
        /// </param>
        /// <param name="regionOfInterest">
        /// The region of interest.
        /// </param>
        /// <param name="outline">
        /// The outline reported for the image capture.
        /// </param>
        /// <param name="status">The status of the outline detection result.
        /// </param>
        /// <param name="settings">
        /// The settings used to detect the outline.
        /// </param>
        /// <param name="boundaryDetectionMethod">
        /// Which method used for boundary detection. old, new, test, this param is for testing purpose
        /// </param>
        /// <returns>
        /// The <see cref="OutlineDetectionLog"/>.
        /// </returns>
        public OutlineDetectionLog CreateOutlineDetectionLogEntry(
            Guid imageCaptureId,
            byte[] regionOfInterest,
            byte[] outline,
            int status,
            string settings,
            ConfigurationConstants.BoundaryDetectionMethod boundaryDetectionMethod)
        {
            // Both the outline and the settings are required. The region of interest may be null.
            if (outline == null)
            {
                throw new ArgumentNullException("outline");
            }

            if (string.IsNullOrEmpty(settings))
            {
                throw new ArgumentNullException("settings");
            }
                                                         
            OutlineDetectionLog autoOutline = OutlineDetectionLog.CreateNew(
                imageCaptureId,
                regionOfInterest,
                status,
                outline,
                settings,
                (short)boundaryDetectionMethod);                                               

            autoOutline.Save();

            return autoOutline;
        }
    }
}
