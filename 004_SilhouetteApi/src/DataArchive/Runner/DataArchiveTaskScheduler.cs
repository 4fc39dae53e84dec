/*
 * Queues a data archive run on the background job runner and returns the job id. The queued call
 * passes CancellationToken.None, so no token from the caller reaches the run.
 */
namespace Silhouette.Api.DataArchive.Runner
{
    using System;
    using System.Threading;

    public class DataArchiveTaskScheduler : IDataArchiveTaskScheduler
    {
        private readonly IBackgroundJobRunner backgroundJobRunner;

        public DataArchiveTaskScheduler(IBackgroundJobRunner backgroundJobRunner)
        {
            this.backgroundJobRunner = backgroundJobRunner ?? throw new ArgumentNullException(nameof(backgroundJobRunner));
        }

        public string Start(Guid dataArchiveId)
        {
            var jobId = backgroundJobRunner.Enqueue<IDataArchiveTaskRunner>(job => job.RunAsync(dataArchiveId, CancellationToken.None));
            return jobId;
        }
    }
}
