using Galtetec.Geometry;
using Silhouette.Processing.Camera;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// Class housing measure results from SSM. Holds width, length, height and volume estimates, along with point
    /// indices corresponding to exterior, interior and cap regions, and in all cases maps between the pointcloud
    /// and estimates that can be produced.
    /// </summary>
    public class MeasureResult
    {
        public double body_area { get; set; }
        public double cap_area { get; set; }
        public double maxDepth { get; set; }
        public double volume { get; set; }
        public double perimeter { get; set; }
        public double length_axisLength { get; set; }
        public vector[] length_axisLocation { get; set; }
        public double width_axisLength { get; set; }
        public vector[] width_axisLocation { get; set; }

        public MeasurementMethod method { get; set; }

        public List<vector> uv { get; set; }

        public List<vector> xyz { get; set; }

        public List<int[]> interior { get; set; }

        public List<int[]> exterior { get; set; }

        public List<int[]> cap { get; set; }

        public SplineSurfaceModelError Error { get; set; }

        public SplineSurfaceModelMeasureContext context { get; set; }

        public MeasureResult()
        {
            this.body_area = 0;
            this.cap_area = 0;
            this.maxDepth = 0;
            this.volume = 0;
            this.perimeter = 0;
            this.length_axisLength = 0;
            this.length_axisLocation = null;
            this.width_axisLength = 0;
            this.width_axisLocation = null;
            this.method = MeasurementMethod.SurfModel;
            context = null;
        }
    }

    public class MeasureResultSet
    {
        /// <summary>
        /// Contains the  measurement results for the full scar object.
        /// </summary>
        public MeasureResult Outer { get; set; }
        /// <summary>
        /// A list of measurement results for the inside of the scar.
        /// </summary>
        public List<MeasureResult> Inner { get; set; }
    }
}
