/*
 * Represents one SurfaceModelVersion_rowdata record as a change-tracked domain object with audit
 * logging. The query helpers fetch rows from Database.Instance.SurfaceModelVersion and wrap each
 * one through Load, whose Row assignment stores a cloned baseline. CreateNew instead returns an
 * object flagged new with no baseline. Save and Delete compare the working row with that baseline
 * in PopulateAuditItems, log the resulting entries, and then run the insert, update or delete.
 * After Save the baseline matches what was just written.
 */
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    public class SurfaceModelVersion : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Working copy that the accessors read, Save persists and a soft Delete marks as deleted.
        /// </summary>
        private SurfaceModelVersion_rowdata row;
        /// <summary>
        /// Baseline for change detection, set by the Row setter and by Save. It stays null for
        /// objects from CreateNew until their first Save.
        /// </summary>
        private SurfaceModelVersion_rowdata originalRow;

        /// <summary>
        /// These accessors read the row field directly, so they throw if the row has been set to
        /// null.
        /// </summary>
        public int ImageCount => row.imageCount;

        public int VersionNumber => row.versionNumber;

        public int ProcessingVersionNumber => row.processingVersionNumber;

        public string Description => row.description;

        /// <summary>
        /// Puts the four values into an unsaved row without setting an id. With no baseline, the
        /// first Save inserts the row and audits every field as new.
        /// </summary>
        public static SurfaceModelVersion CreateNew(int versionNumber, int imageCount, int processingVersionNumber, string description)
        {
            var newObject = new SurfaceModelVersion
            {
                IsNew = true,
                row = new SurfaceModelVersion_rowdata
                {
                    versionNumber = versionNumber,
                    imageCount = imageCount,
                    processingVersionNumber = processingVersionNumber,
                    description = description
                }
            };

            return newObject;
        }

        /// <summary>
        /// Each row goes through Load, which maps a null row to null, so any null row from the
        /// query becomes a null entry in the list.
        /// </summary>
        public static IList<SurfaceModelVersion> SelectAll()
        {
            return Database.Instance.SurfaceModelVersion.SelectAll().Select(row => Load(row)).ToList();
        }

        /// <summary>
        /// Returns null when the table's latest-row query yields null; that query decides which row
        /// counts as latest.
        /// </summary>
        public static SurfaceModelVersion SelectLatest()
        {
            return Load(Database.Instance.SurfaceModelVersion.SelectLatest());
        }

        /// <summary>
        /// includeDeleted is passed straight to the table query, which decides which rows it
        /// admits.
        /// </summary>
        public static SurfaceModelVersion SelectByVersion(int version, bool includeDeleted = false)
        {
            return Load(Database.Instance.SurfaceModelVersion.SelectByVersion(version, includeDeleted));
        }

        #region IDomainObject Implementation

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.SurfaceModelVersion;

        /// <summary>
        /// A non-null row assigned while the object is not new is cloned as the baseline. A null
        /// row, or any row while IsNew is true, clears the baseline so the next audit treats the
        /// record as created.
        /// </summary>
        public SurfaceModelVersion_rowdata Row
        {
            get { return row; }
            internal set
            {
                row = value;

                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        /// <inheritdoc cref="IVersioned.Version"/>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// True for unsaved objects; otherwise it depends on the row type's Equals comparing the
        /// working row with the baseline.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        #endregion

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static SurfaceModelVersion Load(Guid id)
        {
            return Load(Database.Instance.SurfaceModelVersion.select(id));
        }

        /// <summary>
        /// Load's object initializer leaves IsNew false, so the Row setter stores a baseline. A
        /// null row returns null.
        /// </summary>
        public static SurfaceModelVersion Load(SurfaceModelVersion_rowdata row)
        {
            if (row == null) return null;

            return new SurfaceModelVersion
            {
                Row = row
            };
        }

        /// <summary>
        /// The audit is computed and logged before the database call and only when logChanges is
        /// true. IsNew then chooses between insert and update.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(false);

                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.SurfaceModelVersion.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // Skipped if insert throws, so the object stays new and a later Save attempts the
                // insert again.
                IsNew = false;
            }
            else
            {
                Database.Instance.SurfaceModelVersion.update(Row);
            }

            // The new baseline makes IsDirty false until the row changes again. It also keeps a
            // second Save from auditing the same differences twice.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// A hard delete logs every field with an empty new value. A soft delete logs only changed
        /// fields, which normally means isDeleted alone. When logChanges is false, isDeleted is not
        /// set on the in-memory row and only the table delete runs.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    // Set before PopulateAuditItems so the comparison branch sees isDeleted
                    // change, for example from "False" to "True".
                    row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete);

                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            Database.Instance.SurfaceModelVersion.delete(Row.id, hardDelete);
        }

        #region Audit Logging

        /// <summary>
        /// Reused between calls; PopulateAuditItems clears it each time, so LogChanges gets only
        /// the current operation's entries.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Collects entries in one of three shapes, chosen by whether a baseline exists and whether
        /// this is a hard delete. If both the row and the baseline are null, the method returns
        /// with the buffer empty.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);

            // Uses the working row's id when present, and the baseline's id only when the row is
            // null.
            var objectId = Row != null ? Row.id : originalRow.id;

            if (originalRow == null)
            {
                // No baseline: every field is logged with an empty old value, even fields still
                // holding their defaults.
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelVersion.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.SurfaceModelVersion.Description, null, Row.description, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "versionNumber", AuditLogControlIds.SurfaceModelVersion.VersionNumber, null, Row.versionNumber, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "processingVersionNumber", AuditLogControlIds.SurfaceModelVersion.ProcessingVersionNumber, null, Row.processingVersionNumber, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "imageCount", AuditLogControlIds.SurfaceModelVersion.ImageCount, null, Row.imageCount, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelVersion.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelVersion.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Removal: every field is logged with its old value and an empty new value,
                // regardless of whether anything changed.
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelVersion.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.SurfaceModelVersion.Description, originalRow.description, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "versionNumber", AuditLogControlIds.SurfaceModelVersion.VersionNumber, originalRow.versionNumber, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "processingVersionNumber", AuditLogControlIds.SurfaceModelVersion.ProcessingVersionNumber, originalRow.processingVersionNumber, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "imageCount", AuditLogControlIds.SurfaceModelVersion.ImageCount, originalRow.imageCount, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelVersion.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelVersion.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Update: logAll is false, so only fields whose formatted values differ produce
                // entries.
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelVersion.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.SurfaceModelVersion.Description, originalRow.description, Row.description, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "versionNumber", AuditLogControlIds.SurfaceModelVersion.VersionNumber, originalRow.versionNumber, Row.versionNumber, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "processingVersionNumber", AuditLogControlIds.SurfaceModelVersion.ProcessingVersionNumber, originalRow.processingVersionNumber, Row.processingVersionNumber, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "imageCount", AuditLogControlIds.SurfaceModelVersion.ImageCount, originalRow.imageCount, Row.imageCount, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelVersion.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelVersion.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Non-Guid values are formatted with the invariant culture, and null becomes an empty
        /// string. For example, imageCount going from 12 to 15 compares "12" with "15" and adds an
        /// entry, while an unchanged description adds nothing.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
            Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
            var newString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

            if (logAll || oldString != newString)
            {
                var item = new AuditLog.LogItems(
                    objectId: objectId,
                    identity: identity,
                    auditLogControlId: auditLogControlId,
                    objectProperty: objectProperty,
                    oldValue: oldString,
                    newValue: newString,
                    logDateTime: SystemClock.Instance.GetCurrentInstant(),
                    newValueObjectId: null,
                    auditLogActionId: auditLogActionId
                );

                auditItems.Add(item);
            }
        }

        /// <summary>
        /// The id arguments bind here because Guid converts to Guid? more specifically than to
        /// object. The new Guid is also kept as newValueObjectId, and a null new value, as on
        /// removal, leaves it null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
            Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldString = oldValue != null ? oldValue.ToString() : String.Empty;
            var newString = newValue != null ? newValue.ToString() : String.Empty;

            if (logAll || oldString != newString)
            {
                var item = new AuditLog.LogItems(
                    objectId: objectId,
                    identity: identity,
                    auditLogControlId: auditLogControlId,
                    objectProperty: objectProperty,
                    oldValue: oldString,
                    newValue: newString,
                    logDateTime: SystemClock.Instance.GetCurrentInstant(),
                    newValueObjectId: newValue,
                    auditLogActionId: auditLogActionId
                );

                auditItems.Add(item);
            }
        }

        #endregion
    }
}
