/*
 * Result codes for surface modelling; the values run 0 to 6, and ErrorOther is set apart at 99.
 */
namespace Silhouette.Api.StructureFromMotion
{
    public enum SurfaceModellingResult
    {
        Success = 0,
        ErrorRetrievingToken = 1,
        InvalidRequest = 2,
        ErrorProcessing = 3,
        FiducialNotDetected = 4,
        FeaturesDoNotConverge = 5,
        FiducialError = 6,
        ErrorOther = 99,
    }
}
