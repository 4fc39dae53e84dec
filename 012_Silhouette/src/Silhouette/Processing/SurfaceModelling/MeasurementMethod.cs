namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// The measurement method to use
    /// </summary>
    public enum MeasurementMethod
    {
        /// <summary>
        /// Normal algorithm for surface measurement
        /// </summary>
        SurfModel = 0,
        /// <summary>
        /// An alternate method of measurement using a plane for a 3D clip volume.
        /// </summary>
        FixedDepthPlane = 1
    }
}
