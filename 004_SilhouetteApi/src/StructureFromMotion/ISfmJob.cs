using System;
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;
using Silhouette.Api.Infrastructure;

namespace Silhouette.Api.StructureFromMotion
{
    /// <summary>
    /// On both job methods Hangfire's own retry is set to zero attempts, so any retrying is
    /// governed by SfmAutomaticRetryPolicy. The methods throw on failures meant to be retried, so
    /// don't catch those. Hangfire supplies the PerformContext when it runs the job, and callers
    /// that enqueue pass null.
    /// </summary>
    public interface ISfmJob
    {
        /// <summary>
        /// Tests the connection to the Silhouette.Azure.SurfaceModelling API and returns the result.
        /// </summary>
        /// <returns>A Task that resolves to a PingResult object.</returns>
        Task<PingResult> TestAzureServiceConnection();

        /// <summary>
        /// Extracts features from UIM for a single image in a set, calls the SurfaceModeling end point to perform feature extraction, saves the result, and constructs and saves the full pipeline SfmResults.
        /// Throws an exception if any steps fail that may merit a retry
        /// </summary>
        /// <param name="clientId">The client's unique Id.</param>
        /// <param name="patientId">The guid of the associated patient.</param>
        /// <param name="imageSetId">The guid of the associated image set.</param>
        /// <param name="imageIndex">The index of the image</param>
        /// <param name="context"></param>
        /// <returns></returns>
        [AutomaticRetry(Attempts = 0)]
        [SfmAutomaticRetryPolicy]
        Task ExtractImageFeatures(string clientId, Guid patientId, Guid imageSetId, int imageIndex, PerformContext context = null);

        /// <summary>
        /// Calls the SurfaceModeling end point to perform feature matching, saves the result, and constructs and saves the full pipeline SfmResults.
        /// Throws an exception if any steps fail that may merit a retry
        /// </summary>
        /// <param name="clientId">The client's unique Id.</param>
        /// <param name="patientId">The guid of the associated patient.</param>
        /// <param name="imageSetId">The guid of the associated image set.</param>
        /// <param name="context"></param>
        /// <returns></returns>
        [AutomaticRetry(Attempts = 0)]
        [SfmAutomaticRetryPolicy]
        Task MatchImageFeatures(string clientId, Guid patientId, Guid imageSetId, PerformContext context = null);
    }
}
