namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// The error codes for including in the SurfaceModel
    /// </summary>
    public enum SplineSurfaceModelError
    {
        /// <summary>
        /// No Error for Silhouette surface modelling
        /// </summary>
        None = 0,
        /// <summary>
        /// Too few points detected for laser 1
        /// </summary>
        TooFewLaser1Points =                    0x00000001,
        /// <summary>
        /// Too few points detected for laser 2
        /// </summary>
        TooFewLaser2Points =                    0x00000002,
        /// <summary>
        /// Too few points detected for laser 3
        /// </summary>
        TooFewLaser3Points =                    0x00000004,
        /// <summary>
        /// Fitting the surface to the points failed
        /// </summary>
        SurfaceFittingError =                   0x00000008,
        /// <summary>
        /// The boundary failed its checks
        /// </summary>
        InvalidBoundary =                       0x00000009,
        /// <summary>
        /// Triangulating the surface failed
        /// </summary>
        SurfaceTriangulationError =             0x0000000A,
        /// <summary>
        /// Only the area could be modelled
        /// </summary>
        AreaOnly =                              0x0000000B,
        /// <summary>
        /// The axes are invalid
        /// </summary>
        InvalidAxes =                           0x0000000C,
        /// <summary>
        /// Evaluating the model failed
        /// </summary>
        EvaluationError = 0x0000000D,
        /// <summary>
        /// No sensor information is available
        /// </summary>
        NoSensorInformationAvailable = 0x0000000E
    }
}
