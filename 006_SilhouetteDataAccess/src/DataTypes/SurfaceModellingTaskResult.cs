/*
 * Result codes of a surface modelling task, grouped by hundreds: 0 for success, 1xx input
 * validation, 2xx fiducial, 3xx Colmap and 4xx extraction, with negative codes for unknown and
 * token errors. The aliases reuse existing codes. The final group adds new codes after the last
 * code of each range; for example, NotFound is 106, after ParameterInvalid's 105.
 */
namespace Silhouette.DataAccess.DataTypes
{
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
        /// A warning code inside the error range; it is not zero, so any test against Success alone
        /// counts it as a failure.
        /// </summary>
        WarningColmapMapperNonConvergence = 306,
        ErrorColmapModelConverter = 307,
        ErrorColmapMovingOutputFiles = 308,

        // Extraction
        ErrorPrimaryImageUnused = 400,
        ErrorPoorConvergence = 401,

        /// <summary>
        /// The negative codes sit outside every group. Unknown is -1, not 0, so an unset value
        /// reads as Success.
        /// </summary>
        Unknown = -1,
        ErrorRetrievingToken = -2,

        // The surface modelling job's names for the results above.
        FailedToRetrieveToken = ErrorRetrievingToken,
        TokenRetrievalFailure = ErrorRetrievingToken,
        BadRequest = BadArguments,
        ErrorInExtractingFeature = ErrorColmapFeatureExtraction,
        ErrorInMatchingFeature = ErrorColmapMatcher,

        // Results the job names that stand apart from every result above, in their groups.
        NotFound = 106,
        NotAcceptable = 107,
        InvalidPayload = 108,
        FiducialError = 205,
        ErrorInTriangulatingFeatures = 309,
        ErrorInRemovingOutliers = 310,
        ErrorInMeshing = 311,
        ErrorInStoring = 312,
        FeatureMatchingFailed = 402,
        CouldNotRegisterImages = 403,
        FeatureOutlierMismatch = 404,
        MultipleObjects = 405,
        IncrementalFailed = 406
    }
}
