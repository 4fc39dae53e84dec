/*
 * Wraps one stored software-version record for a device type as a domain object that can be
 * created, loaded, saved and deleted, with audit entries logged along the way. Static methods read
 * rows from Database.Instance.SoftwareVersion and wrap them. The Row setter keeps a clone in
 * originalRow, and that clone is the baseline for both IsDirty and the audit diff. Save and Delete
 * first build audit items by comparing originalRow with row, then hand them to AuditLog, then
 * write to the database; Save afterwards resets the baseline to the saved state.
 */
using Silhouette.AuditLog;
using Silhouette.Common;
using Silhouette.Common.Util;
using Silhouette.Common.M2;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Audit;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class SoftwareVersion : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Current, editable state of the record; every property reads and writes through it.
        /// </summary>
        private SoftwareVersion_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved, or null for an unsaved object;
        /// PopulateAuditItems treats null here as a newly created record.
        /// </summary>
        private SoftwareVersion_rowdata originalRow;

        #region private variables

        /// <summary>
        /// Reused buffer that PopulateAuditItems clears and refills on every Save or Delete, so it
        /// only ever holds the items for the latest call.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #endregion

        #region ctor

        private SoftwareVersion()
        {
        }

        #endregion

        #region Public Methods

        public DateTime DateInstalled
        {
            get => this.Row.dateInstalled;
            set => this.Row.dateInstalled = value;
        }

        public Version ClientVersion
        {
            get
            {
                // If the stored text does not parse as a System.Version, TryParse leaves v null,
                // so this property returns null rather than throwing.
                System.Version.TryParse(this.Row.version, out var v);

                return v;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// The Instant is stored as a UTC DateTime. The returned object is not persisted until Save
        /// is called.
        /// </summary>
        public static SoftwareVersion CreateNew(DeviceType deviceType, string version, string cabName, Instant installed)
        {
            var softwareVersion = new SoftwareVersion();

            var row = new SoftwareVersion_rowdata
                          {
                              deviceType = (int)deviceType,
                              version = version,
                              cabName = cabName,
                              dateInstalled = installed.ToDateTimeUtc()
                          };

            // IsNew must be set before Row is assigned: the Row setter only takes a baseline clone
            // when IsNew is false, so this order leaves originalRow null and Save inserts instead
            // of updating.
            softwareVersion.IsNew = true;
            softwareVersion.Row = row;

            return softwareVersion;
        }

        public static List<SoftwareVersion> Select(DeviceType deviceType)
        {
            // Each row passes through Load(row), so every result has its own baseline clone and
            // starts out not dirty.
            return Database.Instance.SoftwareVersion.SelectByDeviceType(deviceType).Select(Load).ToList();
        }

        /// <summary>
        /// Picks one row for the device type or returns null when none match. M2 cameras need a
        /// non-empty base version, and only rows whose parsed M2PatchVersion.Base equals it
        /// (ignoring case) are considered, newest PatchDate first. All other device types sort by
        /// version string with SoftwareVersionComparer and break ties on the later dateInstalled.
        /// </summary>
        public static SoftwareVersion SelectLatest(DeviceType deviceType, string m2CameraImageBaseVersion = null)
        {
            var rows = Database.Instance.SoftwareVersion.SelectByDeviceType(deviceType);

            SoftwareVersion_rowdata row;

            if (deviceType == DeviceType.SilhouetteM2Camera)
            {
                if (string.IsNullOrEmpty(m2CameraImageBaseVersion))
                {
                    throw new ArgumentException(nameof(m2CameraImageBaseVersion));
                }

                // Each row is paired with its parsed patch version, so the text is parsed once and
                // then used for both the filter and the sort.
                row = rows
                    .Select(a => new Tuple<SoftwareVersion_rowdata, M2PatchVersion>(a, new M2PatchVersion(a.version)))
                    .Where(t => string.Equals(t.Item2.Base, m2CameraImageBaseVersion,
                               StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(t => t.Item2.PatchDate)
                    .Select(t => t.Item1).FirstOrDefault();
            }
            else
            {
                row = rows.OrderByDescending(a => a.version, new SoftwareVersionComparer())
                    .ThenByDescending(b => b.dateInstalled).FirstOrDefault();
            }

            if (row == null)
            {
                return null;
            }

            // IsNew is false here, so the Row setter clones the row as the baseline, the same as
            // Load does.
            SoftwareVersion softwareVersion = new SoftwareVersion
                                              {
                                                  Row = row
                                              };

            return softwareVersion;
        }

        /// <summary>
        /// Removes the record by id only; unlike the instance Delete, it writes no audit entries.
        /// </summary>
        public static void Delete(Guid softwareVersionId)
        {
            Database.Instance.SoftwareVersion.delete(softwareVersionId);
        }

        #endregion

        #region Implementation of IDomainObject

        public Guid Id => this.Row.id;

        public LoggingType LoggingType => LoggingType.SoftwareVersion;

        public SoftwareVersion_rowdata Row
        {
            get => row;
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                    return;
                }

                originalRow = null;
            }
        }

        /// <summary>
        /// Exposes serverChangeDate as Unix ticks, so a change made on the server gives a different
        /// value.
        /// </summary>
        public long Version => this.Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A loaded or saved object counts as dirty once row no longer equals its clone according
        /// to the row type's Equals; a new object is always dirty.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Returns null when the select returns no row, because Load(row) passes a null row
        /// through.
        /// </summary>
        public static SoftwareVersion Load(Guid id)
        {
            return Load(Database.Instance.SoftwareVersion.select(id));
        }

        public static SoftwareVersion Load(SoftwareVersion_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            SoftwareVersion softwareVersion = new SoftwareVersion
                                              {
                                                  Row = row
                                              };

            return softwareVersion;
        }

        /// <summary>
        /// Audit items are built from the unsaved difference and logged before the database call.
        /// If the insert throws, the exception propagates with IsNew still true and the baseline
        /// unchanged.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems(false);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.SoftwareVersion.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // From now on Save updates, and because originalRow is set below, later audits
                // take the Updated branch.
                IsNew = false;
            }
            else
            {
                Database.Instance.SoftwareVersion.update(this.Row);
            }

            //Update original row
            originalRow = row.Clone(false);
        }

        public void Delete()
        {
            Delete(true);
        }

        /// <summary>
        /// Passing true to PopulateAuditItems records every field's old value with an empty new
        /// value. An object that was never saved has no originalRow, so it still takes the New row
        /// branch.
        /// </summary>
        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems(true);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            Database.Instance.SoftwareVersion.delete(this.Row.id, true);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user from the ambient AuditContext wins; the current claims principal is used
            // only when there is none.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();

            // Nothing to compare, so the list stays empty and no audit entry is written.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // The row is preferred for the object id, and the snapshot is used only when the row
            // is gone.
            var objectId = Row != null ? Row.id : originalRow.id;

            // The branches are tested in order: a missing baseline means a creation even on hard
            // delete, then a missing row or hard delete means a deletion, and anything else is an
            // update.
            if (this.originalRow == null)
            {
                #region New row

                // Row.id is a Guid, so this and the other id lines bind to the Guid? overload,
                // because C# ranks the Guid-to-Guid? conversion above boxing to object.
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.SoftwareVersion.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "version", AuditLogControlIds.SoftwareVersion.Version, null, this.Row.version, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "cabName", AuditLogControlIds.SoftwareVersion.CabName, null, this.Row.cabName, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "dateInstalled", AuditLogControlIds.SoftwareVersion.DateInstalled, null, this.Row.dateInstalled, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.SoftwareVersion.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "deviceType", AuditLogControlIds.SoftwareVersion.DeviceType, null, this.Row.deviceType, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "fileHash", AuditLogControlIds.SoftwareVersion.FileHash, null, this.Row.fileHash, true, auditLogActionId);
                #endregion
            }

            else if (this.Row == null || hardDelete)
            {
                #region Deleted

                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.SoftwareVersion.Id, originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "version", AuditLogControlIds.SoftwareVersion.Version, originalRow.version, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "cabName", AuditLogControlIds.SoftwareVersion.CabName, originalRow.cabName, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "dateInstalled", AuditLogControlIds.SoftwareVersion.DateInstalled, originalRow.dateInstalled, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.SoftwareVersion.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "deviceType", AuditLogControlIds.SoftwareVersion.DeviceType, originalRow.deviceType, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "fileHash", AuditLogControlIds.SoftwareVersion.FileHash, originalRow.fileHash, null, true, auditLogActionId);
                #endregion
            }

            else
            {
                #region Updated

                // Here logAll is false, so only fields whose text form differs from the baseline
                // produce an item; for example, a changed cabName with everything else unchanged
                // yields a single entry.
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.SoftwareVersion.Id, originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "version", AuditLogControlIds.SoftwareVersion.Version, originalRow.version, this.Row.version, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "cabName", AuditLogControlIds.SoftwareVersion.CabName, originalRow.cabName, this.Row.cabName, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "dateInstalled", AuditLogControlIds.SoftwareVersion.DateInstalled, originalRow.dateInstalled, this.Row.dateInstalled, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.SoftwareVersion.ModSyncState, originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "deviceType", AuditLogControlIds.SoftwareVersion.DeviceType, originalRow.deviceType, this.Row.deviceType, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "fileHash", AuditLogControlIds.SoftwareVersion.FileHash, originalRow.fileHash, this.Row.fileHash, false, auditLogActionId);
                #endregion
            }
        }

        /// <summary>
        /// Values are turned into invariant-culture strings, with null as the empty string, so the
        /// comparison below works on text and does not depend on the thread's culture.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId,  string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string convertedOldValue = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string convertedNewValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            //check what has changed
            if (logAll || convertedOldValue != convertedNewValue)
            {
                // Each item is stamped with the clock's current instant when it is created.
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, convertedOldValue,
                    convertedNewValue, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);

                this.auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Guid overload, used for the id fields. Unlike the object overload, it passes the new
        /// Guid as the extra LogItems argument instead of null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string convertedOldValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string convertedNewValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            //check what has changed
            if (logAll || convertedOldValue != convertedNewValue)
            {
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, convertedOldValue,
                    convertedNewValue, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);

                // Items accumulate in the shared list, which Save or Delete hands to
                // AuditLog.LogChanges once all fields have been checked.
                this.auditItems.Add(logItem);
            }
        }

        #endregion
    }
}
