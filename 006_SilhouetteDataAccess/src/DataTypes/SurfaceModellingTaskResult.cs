namespace Silhouette.DataAccess.DataTypes
{
    /// <summary>
    /// Codes are grouped by the hundreds: 1xx input, 2xx fiducial, 3xx Colmap, 4xx extraction.
    /// Negative values are local failures, and zero is success.
    /// </summary>
    public enum SurfaceModellingTaskResult
    {
        Success = 0,

        // Input validation error
        BadArguments = 101,
        ImageFileNotFound = 102,
        DatabaseFileNotFound = 103,
        ParameterFile = 104,
        ParameterInvalid = 105,

        // Fiducial module errors
        FiducialInvalidParameters = 200,
        FiducialFileInvalid = 201,
        FiducialDescriptorInvalid = 202,
        FiducialNotDetected = 203,
        NotEnoughPointsAroundFiducial = 204,

        // Colmap module errors
        ErrorColmapParameters = 300,
        ErrorColmapDbCreation = 301,
        ErrorColmapDbMerge = 302,
        ErrorColmapFeatureExtraction = 303,
        ErrorColmapMatcher = 304,
        ErrorColmapMapper = 305,
        /// <summary>
        /// Unlike its neighbours, this one is named as a warning, not an error.
        /// </summary>
        WarningColmapMapperNonConvergence = 306,
        ErrorColmapModelConverter = 307,
        ErrorColmapMovingOutputFiles = 308,

        // Extraction
        ErrorPrimaryImageUnused = 400,
        ErrorPoorConvergence = 401,

        /// <summary>
        /// Negative codes sit outside the numbered module ranges.
        /// </summary>
        Unknown = -1,
        ErrorRetrievingToken = -2
    }
}
