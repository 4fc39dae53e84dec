/*
 * Outcome codes for fiducial detection; each integer is set explicitly, with Success as zero.
 */
namespace Silhouette.Api.StructureFromMotion
{
    public enum FiducialDetectionResult
    {
        Success = 0,
        FiducialNotDetected = 1,
        FiducialError = 2
    }
}
