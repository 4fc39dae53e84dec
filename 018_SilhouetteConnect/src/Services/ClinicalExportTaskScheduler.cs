namespace Silhouette.Connect.Services
{
    using System;
    using System.Threading;
    using Silhouette.Api;
    using Silhouette.Api.ClinicalExport;

    /// <summary>
    /// Runs clinical exports as background jobs.
    /// </summary>
    public class ClinicalExportTaskScheduler : IClinicalExportTaskScheduler
    {
        private readonly IBackgroundJobRunner backgroundJobRunner;

        public ClinicalExportTaskScheduler(IBackgroundJobRunner backgroundJobRunner)
        {
            this.backgroundJobRunner = backgroundJobRunner ?? throw new ArgumentNullException(nameof(backgroundJobRunner));
        }

        public string Start(Guid clinicalExportId)
        {
            return this.backgroundJobRunner.Enqueue<IClinicalExportTask>(task => task.Run(clinicalExportId, CancellationToken.None));
        }

        /// <summary>
        /// Only an export that has not started yet can be stopped.
        /// </summary>
        public bool Stop(Guid clinicalExportId, string hangfireId)
        {
            return this.backgroundJobRunner.Delete(hangfireId);
        }
    }
}
