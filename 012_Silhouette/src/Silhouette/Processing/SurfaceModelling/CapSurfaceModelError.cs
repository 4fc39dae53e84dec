using Galtetec.Geometry;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// Error codes for cap surface modelling
    /// </summary>
    public enum CapSurfaceModelError
    {
        /// <summary>
        /// No error
        /// </summary>
        None =                                  0x00000000,

        /// <summary>
        /// Mathlab function that fits surface to point cloud and verifies it
        /// </summary>
        SurfaceFittingError =                   0x00000008,

        /// <summary>
        /// Silhouette Capitation airway fails boundary checks
        /// </summary>
        InvalidBoundary =                       0x00000009,

        /// <summary>
        /// Mathlab function for building a triangle mesh using surface. verifies it
        /// </summary>
        SurfaceTriangulationError =             0x0000000A,
        /// <summary>
        /// Mathlab function that fits single surface to 'up' point cloud only
        /// </summary>
        AreaOnly =                              0x0000000B,

        /// <summary>
        /// Surface Modelling data is not in the default rotation (no target detected?)
        /// </summary>
        InvalidAxes =                           0x0000000C,
        /// <summary>
        /// Silhouette Capitation airway failed point cloud extends too far up, down, left, right
        /// </summary>
        EvaluationError =                       0x0000000D,

        /// <summary>
        /// Surface modelling data does not contain enough points, within lasers, to evaluate a model
        /// </summary>
        InsufficentNearbyPoints =               0x0000000E
    }
}
