/*
 * Runs DFU boundary detection on a bitmap, using a list of cropping vectors and DFUSettings.
 */
using System.Collections.Generic;
using System.Drawing;
using Silhouette.Processing.BoundaryDetection;
using vector = Galtetec.Geometry.vector;

namespace Silhouette.Api.Image.BoundaryDetection
{
    public interface IDfuBoundaryDetection
    {
        DfuBoundaryDetectionResult Execute(Bitmap bitmap, List<vector> croppingVectors, DFUSettings settings);
    }
}
