/*
 * Manages clinical export records, the units linked to them and the files an export leaves on
 * disk. Update methods load a record through FetchClinicalExport, which throws for an unknown id,
 * then change one field and save. CreateClinicalExport writes the export and its unit rows inside
 * one transaction. The delete methods remove the exported file from the given directory before
 * deleting the record, and the injected clock sets the age cutoff for bulk deletion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using log4net;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;
using Silhouette.DataAccess.Framework;
using ILog = log4net.ILog;

namespace Silhouette.DataAccess.Repositories
{
	public class ClinicalExportRepository : IClinicalExportRepository
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ClinicalExportRepository));

		private readonly IClock clock;

		public ClinicalExportRepository(IClock clock)
		{
			this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
		}

		public ClinicalExport GetClinicalExport(Guid clinicalExportId)
		{
			return ClinicalExport.Load(clinicalExportId);
		}

		public System.Collections.Generic.List<ClinicalExport> GetClinicalExportsForUser(Guid staffUserId, DateTime maximumAgeOfClinicalExportUtc)
		{
			return ClinicalExport.SelectByStaffUser(staffUserId, maximumAgeOfClinicalExportUtc);
		}

		public System.Collections.Generic.List<ClinicalExport> GetClinicalExportCreatedBefore(DateTime createdDateTimeUtc)
		{
			return ClinicalExport.SelectRecordsCreatedBefore(createdDateTimeUtc);
		}

		/// <summary>
		/// A null or empty job id passes the length check and is saved as given. Only ids longer
		/// than 128 characters are rejected, and that happens before any load.
		/// </summary>
		public void UpdateClinicalExportHangfireJobId(Guid clinicalExportId, string hangFireJobId)
		{
			if (!string.IsNullOrEmpty(hangFireJobId) && hangFireJobId.Length > 128)
			{
				throw new InvalidOperationException("The hangFire job id cannot exceed 128 characters.");
			}

			var clinicalExport = FetchClinicalExport(clinicalExportId);
			clinicalExport.HangfireJobId = hangFireJobId;
			clinicalExport.Save();
		}

		/// <summary>
		/// File names have the same 128-character limit, and null or empty is stored unchanged.
		/// </summary>
		public void UpdateClinicalExportFileName(Guid clinicalExportId, string fileName)
		{
			if (!string.IsNullOrEmpty(fileName) && fileName.Length > 128)
			{
				throw new InvalidOperationException("The filename cannot exceed 128 characters.");
			}

			var clinicalExport = FetchClinicalExport(clinicalExportId);
			clinicalExport.FileName = fileName;
			clinicalExport.Save();
		}

		public void UpdateClinicalExportStatus(Guid clinicalExportId, ClinicalExportStatus status)
		{
			Log.DebugFormat("Updating clinical export id: {0} to status {1}", clinicalExportId, status);
			var record = FetchClinicalExport(clinicalExportId);
			record.Status = status;
			record.Save();
		}

		/// <summary>
		/// Rejects an empty staff id and an inverted date range. It then saves the export and one
		/// ClinicalExportUnit row per unit id in a read-committed transaction, which is committed
		/// only after every row is saved. A null or empty unit list creates the export with no unit
		/// rows.
		/// </summary>
		public ClinicalExport CreateClinicalExport(Guid staffUserId, ClinicalExportType exportType,
			Guid assessmentTypeVersionId, OffsetDateTime? from, OffsetDateTime? to, Guid? patientId, List<Guid> unitIds, bool isDataArchive = false)
		{
			if (staffUserId == Guid.Empty)
			{
				throw new ArgumentException("A staff user id is required");
			}

			if (from != null && to != null)
			{
				// Only the calendar dates are compared, so a from value later in the day than to
				// on the same date is accepted. Leaving either bound null skips the check.
				if (from.Value.Date > to.Value.Date)
				{
					throw new ArgumentException($"The from date cannot be greater than the to date. From:{from.Value.Date} To:{to.Value.Date}");
				}
			}

			using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
			{
				var clinicalExport = ClinicalExport.CreateNew(staffUserId, exportType, assessmentTypeVersionId, from, to, patientId, isDataArchive);
				clinicalExport.Save();

				if (unitIds != null && unitIds.Any())
				{
					foreach (var unitId in unitIds)
					{
						// Add an entry for each selected unit into the export unit table
						var unit = ClinicalExportUnit.CreateNew(clinicalExport.Id, unitId);
						unit.Save();
					}
				}

				transaction.Commit();
				return clinicalExport;
			}
		}

		/// <summary>
		/// The result of the file deletion is ignored. If deletion fails, the warning is logged and
		/// the record is deleted anyway.
		/// </summary>
		public void DeleteClinicalExport(Guid clinicalExportId, string exportedFilesDirectory)
		{
			if (string.IsNullOrEmpty(exportedFilesDirectory)) throw new ArgumentNullException(nameof(exportedFilesDirectory));
			var clinicalExport = FetchClinicalExport(clinicalExportId);
			if (!string.IsNullOrEmpty(clinicalExport.FileName))
			{
				var filePath = Path.Combine(exportedFilesDirectory, clinicalExport.FileName);
				TryDeleteFile(filePath);
			}

			clinicalExport.Delete();
		}

		/// <summary>
		/// Deletes every export created more than maximumAgeOfExportedData days before the clock's
		/// current time and returns how many records were removed.
		/// </summary>
		public int DeleteClinicalExports(int maximumAgeOfExportedData, string exportedFilesDirectory)
		{
			if (string.IsNullOrEmpty(exportedFilesDirectory)) throw new ArgumentNullException(nameof(exportedFilesDirectory));
			var numberDeleted = 0;
			// For example, with maximumAgeOfExportedData 30, only exports created before now minus
			// 30 days qualify. The subtraction is done on a UTC DateTime.
			var dateToDeleteTo = clock.GetCurrentInstant().ToDateTimeUtc().AddDays(-maximumAgeOfExportedData);
			var clinicalExports = GetClinicalExportCreatedBefore(dateToDeleteTo);
			foreach (var clinicalExport in clinicalExports)
			{
				if (!string.IsNullOrEmpty(clinicalExport.FileName))
				{
					var filePath = Path.Combine(exportedFilesDirectory, clinicalExport.FileName);
					// An export whose file cannot be deleted keeps its record and is not counted,
					// so a later run tries again. A record without a file name is deleted
					// directly.
					if (!TryDeleteFile(filePath))
					{
						continue;
					}
				}
				clinicalExport.Delete();
				numberDeleted++;
			}

			return numberDeleted;
		}

		/// <summary>
		/// Returns true when the file is deleted or was not there. Returns false, after logging,
		/// when any exception occurs.
		/// </summary>
		private static bool TryDeleteFile(string filePath)
		{
			try
			{
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Unable to delete file " + filePath, ex);
				return false;
			}
			return true;
		}

		private static ClinicalExport FetchClinicalExport(Guid clinicalExportId)
		{
			var clinicalExport = ClinicalExport.Load(clinicalExportId);
			if (clinicalExport == null)
			{
				throw new InvalidOperationException(string.Format("Unknown clinical export Id {0}", clinicalExportId));
			}
			return clinicalExport;
		}
	}
}
