/*
 * Extension methods on SurfaceModellingTaskResult turn the detailed task outcome into the coarser
 * SurfaceModellingResult used as Status by the completion DTOs, and sort outcomes for retrying.
 * IsRetryable builds on IsNonRetryable, so the five values listed there are the only defined
 * values it excludes.
 */
using System;

using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.StructureFromMotion;
public static class TaskResultMapper
{

    /// <summary>
    /// Many task outcomes fold into a few categories: request faults become InvalidRequest,
    /// pipeline stage errors become ErrorProcessing, images that cannot be reconstructed together
    /// become FeaturesDoNotConverge, and the two fiducial outcomes keep their own values. Any value
    /// not listed, including a number with no named member cast to the enum, falls to ErrorOther.
    /// </summary>
    public static SurfaceModellingResult ToSurfaceModellingResult(this SurfaceModellingTaskResult taskStatus) =>
        taskStatus switch
        {
            SurfaceModellingTaskResult.Success                   => SurfaceModellingResult.Success,

            SurfaceModellingTaskResult.FailedToRetrieveToken     => SurfaceModellingResult.ErrorRetrievingToken,

            SurfaceModellingTaskResult.BadRequest                => SurfaceModellingResult.InvalidRequest,
            SurfaceModellingTaskResult.NotFound                  => SurfaceModellingResult.InvalidRequest,
            SurfaceModellingTaskResult.NotAcceptable             => SurfaceModellingResult.InvalidRequest,
            SurfaceModellingTaskResult.InvalidPayload            => SurfaceModellingResult.InvalidRequest,

            SurfaceModellingTaskResult.ErrorInExtractingFeature  => SurfaceModellingResult.ErrorProcessing,
            SurfaceModellingTaskResult.ErrorInMatchingFeature    => SurfaceModellingResult.ErrorProcessing,
            SurfaceModellingTaskResult.ErrorInTriangulatingFeatures => SurfaceModellingResult.ErrorProcessing,
            SurfaceModellingTaskResult.ErrorInRemovingOutliers   => SurfaceModellingResult.ErrorProcessing,
            SurfaceModellingTaskResult.ErrorInMeshing            => SurfaceModellingResult.ErrorProcessing,
            SurfaceModellingTaskResult.ErrorInStoring            => SurfaceModellingResult.ErrorProcessing,

            SurfaceModellingTaskResult.FeatureMatchingFailed     => SurfaceModellingResult.FeaturesDoNotConverge,
            SurfaceModellingTaskResult.CouldNotRegisterImages    => SurfaceModellingResult.FeaturesDoNotConverge,
            SurfaceModellingTaskResult.FeatureOutlierMismatch    => SurfaceModellingResult.FeaturesDoNotConverge,
            SurfaceModellingTaskResult.MultipleObjects           => SurfaceModellingResult.FeaturesDoNotConverge,
            SurfaceModellingTaskResult.IncrementalFailed         => SurfaceModellingResult.FeaturesDoNotConverge,

            SurfaceModellingTaskResult.FiducialNotDetected       => SurfaceModellingResult.FiducialNotDetected,

            SurfaceModellingTaskResult.FiducialError             => SurfaceModellingResult.FiducialError,

            _                                                    => SurfaceModellingResult.ErrorOther
        };


    /// <summary>
    /// True only for these five outcomes; any other value, whether it has a named member or not,
    /// gives false.
    /// </summary>
    public static bool IsNonRetryable(this SurfaceModellingTaskResult taskResult) =>
        taskResult is
            // requests that need no retries
            SurfaceModellingTaskResult.FiducialNotDetected          or   // no reference sticker was found in the images
            SurfaceModellingTaskResult.FiducialError                or   // the reference sticker could not be used
            SurfaceModellingTaskResult.FeatureOutlierMismatch       or   // the images uploaded are largely inconsistent  
            SurfaceModellingTaskResult.MultipleObjects              or   // more than one object in one or more images  
            SurfaceModellingTaskResult.IncrementalFailed;                // recovery of camera pose failed, fix upstream
    
    
    /// <summary>
    /// The Enum.IsDefined check keeps out numbers with no named member, so such a value is neither
    /// retryable nor non-retryable, while every defined value outside the five returns true.
    /// </summary>
    public static bool IsRetryable(this SurfaceModellingTaskResult taskResult) =>
        Enum.IsDefined(typeof(SurfaceModellingTaskResult), taskResult) && !IsNonRetryable(taskResult);
}
