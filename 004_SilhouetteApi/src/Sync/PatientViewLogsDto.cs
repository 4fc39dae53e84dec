/*
 * Sync request body: a device Guid and an array of view entries, each naming a patient, a user and
 * a UTC time.
 */
using System;

namespace Silhouette.Api.Sync
{
	public class PatientViewLogsDto
	{
		public Guid DeviceId { get; set; }

		public PatientViewLogDto[] PatientViewLogs { get; set; }
	}

	public class PatientViewLogDto
	{
		public Guid Id { get; set; }

		public Guid PatientId { get; set; }

		public Guid UserId { get; set; }

		public DateTime ViewedDateUtc { get; set; }
	}
}
