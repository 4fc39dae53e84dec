/*
 * Fetches a DetectedFiducial by image capture id and creates new ones from a center, two edge
 * points and a point list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class DetectedFiducialRepository : IDetectedFiducialRepository
    {
        public DetectedFiducial GetByImageCaptureId(Guid imageCaptureId)
        {
            // An empty id throws ArgumentNullException instead of querying.
            if (imageCaptureId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(imageCaptureId), "An image capture ID is required.");
            }

            return DetectedFiducial.GetByImageCaptureId(imageCaptureId);
        }

        /// <summary>
        /// The center and both edges are passed as coordinate tuples alongside the point list, and
        /// the new record is saved before it is returned.
        /// </summary>
        public DetectedFiducial Create(Guid imageCaptureId, (double X, double Y) center, (double X, double Y) edge1, (double X, double Y) edge2, List<PointF> points)
        {
            var detectedFiducial = DetectedFiducial.CreateNew(imageCaptureId, center, edge1, edge2, points);
            detectedFiducial.Save();

            return detectedFiducial;
        }
    }
}
