/*
 * Creates data archive records and updates their job id and status. CreateDataArchive checks its
 * inputs and the configured output location, builds a timestamped directory path under that
 * location, and saves the archive with one unit row per selected unit in a single transaction. The
 * update methods load the archive, throw for an unknown id, change one field and save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
    public class DataArchiveRepository : IDataArchiveRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataArchiveRepository));

        public DataArchive Get(Guid dataArchiveId)
        {
            return DataArchive.Load(dataArchiveId);
        }

        public System.Collections.Generic.IList<DataArchive> GetAll()
        {
            return DataArchive.SelectAll();
        }

        /// <summary>
        /// All four checks run before anything is written. An empty staff id, a blank archive or
        /// instance name, or an unset output location throws.
        /// </summary>
        public DataArchive CreateDataArchive(Guid staffUserId, string archiveName, string instanceName, IEnumerable<Guid> unitIds)
        {
            if (staffUserId == Guid.Empty)
            {
                throw new ArgumentException("A staff user id is required");
            }
            if (string.IsNullOrWhiteSpace(archiveName))
            {
                throw new ArgumentNullException(nameof(archiveName));
            }

            if (string.IsNullOrWhiteSpace(instanceName))
            {
                throw new ArgumentNullException(nameof(instanceName));
            }

            if (string.IsNullOrWhiteSpace(EnvironmentVariable.DataArchive.OutputLocation))
            {
                throw new InvalidOperationException("The data archive environment variable (DataArchiveOutputLocation) is not set.");
            }

            // The timestamp is UTC in the form yyyy-MM-ddTHHmmss, with no colons. The directory
            // name is instanceName_archiveName_timestamp, so two archives with the same names
            // share a path only if they are created in the same second.
            var dateString = DateTime.UtcNow.ToString("yyyy-MM-ddTHHmmss");
            var fileName =  instanceName + "_" + archiveName + "_" + dateString;
            // Only the path is computed and stored here, and this method creates no directory
            // itself.
            var archiveDirectory = System.IO.Path.Combine(EnvironmentVariable.DataArchive.OutputLocation, fileName);

            // The commit comes only after the archive and all its unit rows are saved.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                var dataArchive = DataArchive.CreateNew(staffUserId, archiveName, archiveDirectory);
                dataArchive.Save();

                if (unitIds != null && unitIds.Any())
                {
                    foreach (var unitId in unitIds)
                    {
                        // Add an entry for each selected unit into the data archive unit table
                        var unit = DataArchiveUnit.CreateNew(dataArchive.Id, unitId);
                        unit.Save();
                    }
                }

                transaction.Commit();
                return dataArchive;
            }
        }

        public void UpdateDataArchiveHangfireJobId(Guid dataArchiveId, string hangFireJobId)
        {
            // Null or empty is accepted. Only ids over 128 characters throw, and they do so before
            // the archive is loaded.
            if (!string.IsNullOrEmpty(hangFireJobId) && hangFireJobId.Length > 128)
            {
                throw new InvalidOperationException("The hangFire job id cannot exceed 128 characters.");
            }

            var dataArchive = Get(dataArchiveId);
            if (dataArchive == null)
            {
                throw new InvalidOperationException($"Unknown data archive Id '{dataArchiveId}'. Unable to update the hangfire job Id.");
            }

            dataArchive.HangFireJobId = hangFireJobId;
            dataArchive.Save();
        }

        public void UpdateDataArchiveStatus(Guid dataArchiveId, DataArchiveStatus status)
        {
            var dataArchive = Get(dataArchiveId);
            if (dataArchive == null)
            {
                throw new InvalidOperationException($"Unknown data archive Id '{dataArchiveId}'. Unable to update the status.");
            }

            // Logs the old and new status before saving.
            Log.Debug($"Updating data archive {dataArchiveId} status from {dataArchive.Status} to {status}");
            dataArchive.Status = status;
            dataArchive.Save();
        }
    }
}
