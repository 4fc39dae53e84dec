/*
 * Runs one clinical export by id and records its lifecycle in the repository. A loaded export
 * whose status allows running is marked Running, the executor produces a file, and on success the
 * file name is stored before the status becomes Complete. A missing or non-runnable export only
 * logs a warning and returns without throwing. A failure sets the status to Error and rethrows,
 * while a cancellation rethrows without changing the status, so a cancelled export is left as
 * Running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportTask : IClinicalExportTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClinicalExportTask));
        private readonly IClinicalExportRepository clinicalExportRepository;
        private readonly IClinicalExportExecutor clinicalExportExecutor;

        public ClinicalExportTask(IClinicalExportRepository clinicalExportRepository, IClinicalExportExecutor clinicalExportExecutor)
        {
            this.clinicalExportRepository = clinicalExportRepository ?? throw new ArgumentNullException(nameof(clinicalExportRepository));
            this.clinicalExportExecutor = clinicalExportExecutor ?? throw new ArgumentNullException(nameof(clinicalExportExecutor));
        }

        public async Task Run(Guid clinicalExportId, CancellationToken cancellationToken)
        {
            var clinicalExport = clinicalExportRepository.GetClinicalExport(clinicalExportId);

            if (clinicalExport == null)
            {
                Log.WarnFormat("Unable to load clinical export {0}", clinicalExportId);
                return;
            }

            // CanRun alone decides which statuses allow a run, which stops an export from being
            // started again from a status that does not permit it.
            if (!clinicalExport.Status.CanRun())
            {
                Log.WarnFormat("Unable to run the export as it was not in a valid state to run");
                return;
            }

            // Record we are running
            clinicalExportRepository.UpdateClinicalExportStatus(clinicalExportId, ClinicalExportStatus.Running);

            string fileName;
            try
            {
                // The cancellation token reaches only the executor; the repository updates before
                // and after this call cannot be cancelled.
                fileName = await clinicalExportExecutor.RunExport(clinicalExport, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Export task was cancelled");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error running export", ex);
                clinicalExportRepository.UpdateClinicalExportStatus(clinicalExportId, ClinicalExportStatus.Error);
                throw;
            }

            clinicalExportRepository.UpdateClinicalExportFileName(clinicalExportId, fileName);
            clinicalExportRepository.UpdateClinicalExportStatus(clinicalExportId, ClinicalExportStatus.Complete);
        }
    }
}
