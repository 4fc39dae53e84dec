/*
 * Stores each entry of a device's view-log batch through the view-log repository as a Patient
 * activity tagged with the batch's DeviceId. A failure on one entry is logged with its user and
 * patient ids and then skipped, so the rest of the batch is still stored and the caller gets no
 * per-entry result.
 */
using System;

using log4net;

using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Sync
{
	public class ApiSynchronisationService : IApiSynchronisationService
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ApiSynchronisationService));

		private readonly IViewLogRepository viewLogRepository;

		public ApiSynchronisationService(IViewLogRepository viewLogRepository)
		{
			this.viewLogRepository = viewLogRepository ?? throw new ArgumentNullException(nameof(viewLogRepository));
		}

		public void SyncPatientViewLogs(PatientViewLogsDto logs)
		{
			if (logs == null)
			{
				throw new ArgumentNullException(nameof(logs));
			}

			foreach (var log in logs.PatientViewLogs)
			{
				// The per-entry try keeps one failed insert from stopping the remaining entries.
				try
				{
					viewLogRepository.Create(
						log.PatientId,
						log.UserId,
						log.ViewedDateUtc,
						ViewLogActivityType.Patient,
						logs.DeviceId);
				}
				catch (Exception ex)
				{
					Log.Error($"Failed to sync view log for staff user with id {log.UserId} and patient with id {log.PatientId}.", ex);
				}
			}
		}
	}
}
