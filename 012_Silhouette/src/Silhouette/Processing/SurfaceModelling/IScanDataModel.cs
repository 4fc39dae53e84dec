using System.Collections.Generic;
using Galtetec.Geometry;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// Scan Data Model Base Interface
    /// </summary>
    public interface IScanDataModel
    {
        /// <summary>
        /// This is the ruler tool
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        double? MeasureRuler(vector start, vector end);

        /// <summary>
        /// Measures the given outlines.
        /// This is the outline tool method
        /// </summary>
        /// <param name="outlines"></param>
        /// <param name="extentMethod"></param>
        /// <returns></returns>
        OutlineMeasurementResult[] MeasureOutline(List<vector>[] outlines, polygon.ExtentMethod extentMethod);
    }
}
