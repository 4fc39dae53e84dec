/*
 * Wraps one Mobile2DImageData row behind typed properties for status, image scale, fiducial type,
 * image capture link and user acceptance, and offers loaders that turn data-layer rows into
 * objects. For loaded rows a Clone(false) baseline is kept in originalRow, and IsDirty and the
 * audit builder compare the live row against it. Save and Delete build field-level audit items in
 * new, hard-delete or update mode, pass them to AuditLog.LogChanges, and then call insert, update
 * or delete on Database.Instance. Save takes the baseline again afterwards, so the next save
 * audits only newer edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

using NodaTime;

using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>Domain object (wrapper) class for "Mobile2DImageData".</summary>
    public class Mobile2DImageData : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Buffer that each Save or Delete clears and refills through PopulateAuditItems, so no
        /// item is sent twice.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems
            = new List<AuditLog.LogItems>();

        /// <summary>
        /// Stays null for objects created with IsNew true. That is what sends PopulateAuditItems
        /// into its new-record branch.
        /// </summary>
        private Mobile2DImageData_rowdata originalRow;

        private Mobile2DImageData_rowdata row;

        public Mobile2DImageStatus Status
        {
            // The status is stored as an int in state, and the getter casts without checking the
            // range. An int that matches no enum member comes back as an unnamed
            // Mobile2DImageStatus value.
            get => (Mobile2DImageStatus)Row.state;
            set => Row.state = (int)value;
        }

        public double? ImageScale
        {
            // null is a valid scale. The audit records it as an empty string.
            get => Row.imageScale;
            set => Row.imageScale = value;
        }

        public Guid FiducialTypeId
        {
            get => Row.fiducialTypeFk;
            set => Row.fiducialTypeFk = value;
        }

        public Guid? ImageCaptureId
        {
            // May be null. The overload that creates an empty object leaves it unset.
            get => Row.imageCaptureFk;
            set => Row.imageCaptureFk = value;
        }

        public bool AcceptedByUser
        {
            get => Row.acceptedByUser;
            set => Row.acceptedByUser = value;
        }

        /// <summary>
        /// Read-only here. Within this class it is set only by Delete, and only for a soft delete
        /// with logging on.
        /// </summary>
        public bool IsDeleted => Row.isDeleted;

        public static Mobile2DImageData Load(Guid id, bool includeDeleted)
        {
            // includeDeleted is passed to the data layer, and a missing row comes back as null
            // through Load(row).
            return Load(Database.Instance.Mobile2DImageData.select(id, includeDeleted));
        }

        public static Mobile2DImageData LoadWithExclusiveLock(Guid id)
        {
            // Uses the same null-checking Load(row), so no row means a null result. What the lock
            // covers and how long it lasts is decided by the data layer's SelectWithExclusiveLock.
            return Load(Database.Instance.Mobile2DImageData.SelectWithExclusiveLock(id));
        }

        public static Mobile2DImageData CreateNew(Guid fiducialTypeId)
        {
            // state starts as the enum's default, which converts to 0, while id and imageCaptureFk
            // are left unassigned. IsNew is set before Row so that no baseline is taken and the
            // first Save audits every column.
            return new Mobile2DImageData
            {
                IsNew = true,
                Row = new Mobile2DImageData_rowdata
                {
                    fiducialTypeFk = fiducialTypeId,
                    state = (int)default(Mobile2DImageStatus),
                },
            };
        }

        public static Mobile2DImageData CreateNew(
            Guid id,
            Guid fiducialTypeId,
            Guid imageCaptureId,
            bool acceptedByUser,
            Mobile2DImageStatus state,
            double? imageScale = null)
        {
            // Unlike the single-argument overload, this one sets the primary key and every typed
            // field from the caller.
            return new Mobile2DImageData
            {
                IsNew = true,
                Row = new Mobile2DImageData_rowdata
                {
                    id = id,
                    fiducialTypeFk = fiducialTypeId,
                    imageCaptureFk = imageCaptureId,
                    acceptedByUser = acceptedByUser,
                    state = (int)state,
                    imageScale = imageScale,
                },
            };
        }

        public static Mobile2DImageData GetByImageCaptureId(Guid imageCaptureId)
        {
            // Returns null when no row matches the image capture id.
            return Load(Database.Instance.Mobile2DImageData.SelectByImageCaptureId(imageCaptureId));
        }

        public static IReadOnlyList<Mobile2DImageData> SelectNotAcceptedData(DateTime olderThanDateTimeUtc)
        {
            // Each returned row goes through Load(row), and ToList enumerates the query here, so
            // the caller gets a fixed list rather than a deferred sequence.
            return Database
                .Instance
                .Mobile2DImageData
                .SelectNotAcceptedData(olderThanDateTimeUtc)
                .Select(Load)
                .ToList();
        }

        /// <summary>Read-only property. The primary key.</summary>
        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.Mobile2DImageData;

        /// <summary>The data layer row with the data for this object.</summary>
        public Mobile2DImageData_rowdata Row
        {
            get => row;
            internal set
            {
                // A baseline is taken only for rows that are not new. It is the Clone(false)
                // result, and IsDirty and update-mode auditing compare against it.
                row = value;
                if ((value != null) && !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        /// <summary>Indicates which version of this row that represent (Optimistic locking)</summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // New objects always count as dirty. Otherwise the result comes from the row
                // type's Equals against the baseline from load or the last Save.
                var result = IsNew;
                if (!result)
                {
                    result = !row.Equals(originalRow);
                }

                return result;
            }
        }

        public static bool IsUndefinedId(Guid id) => id == Guid.Empty;

        /// <summary>Loads/Selects the first row of data based on the id</summary>
        public static Mobile2DImageData Load(Guid id)
        {
            // Calls select without the includeDeleted argument and returns null when no row is
            // found.
            return Load(Database.Instance.Mobile2DImageData.select(id));
        }

        /// <summary>Creates a new instance of this class and loads/selects the first row of data based upon the data
        /// pass in as the row variable.</summary>
        public static Mobile2DImageData Load(Mobile2DImageData_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            // The initializer sets Row while IsNew is still false, so a loaded object always gets
            // its baseline.
            return new Mobile2DImageData { Row = row };
        }

        /// <summary>Saves the data to the database, using the method "insert" for new rows and "update" for existing
        /// rows.</summary>
        public void Save(bool logChanges)
        {
            // Auditing happens before the database write, and the false argument selects update
            // mode for stored objects. With logChanges false the row is written without any audit
            // items.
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
                // The catch only rethrows. A failed insert leaves IsNew true, so a retry is still
                // an insert.
                try
                {
                    Database.Instance.Mobile2DImageData.insert(Row);
                }
                catch
                {
                    throw;
                }

                IsNew = false;
            }
            else
            {
                Database.Instance.Mobile2DImageData.update(Row);
            }

            // Taking the baseline again here makes IsDirty and the next Save compare against what
            // was just written.
            originalRow = row.Clone(false);
        }

        /// <summary>Deletes the data row in the database identified by the primary key defined in the Row.</summary>
        public void Delete(bool hardDelete)
        {
            // This overload always logs changes.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            // The flag is set before auditing so that, for a loaded row, update mode records
            // isDeleted going from False to True. When logChanges is false the in-memory flag is
            // not touched.
            if (logChanges)
            {
                //Set IsDeleted flag
                if (hardDelete == false)
                {
                    row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // This call runs regardless of logging, and the hard/soft choice is left to the data
            // layer. The baseline is not taken again afterwards.
            Database.Instance.Mobile2DImageData.delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // Uses the ambient AuditContext user if there is one, and otherwise the user from the
            // current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // Cleared first so that items from an earlier call on this object are not logged
            // again.
            auditItems.Clear();

            // With neither a row nor a baseline the list stays empty, and the Count checks in Save
            // and Delete then skip LogChanges.
            if ((Row == null) && (originalRow == null))
            {
                return;
            }

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);
            // Uses the baseline's id when Row is null.
            var objectId = Row != null ? Row.id : originalRow.id;

            //New
            if (originalRow == null)
            {
                // New mode: there is no baseline, so every column is logged with a null old value
                // and logAll true, even when its new value renders as an empty string.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "id",
                    AuditLogControlIds.Mobile2DImageData.Id,
                    null,
                    Row.id,
                    true,
                    auditLogActionId);

                // state is an int, so it binds to the object overload and is recorded as invariant
                // text such as "0".
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "state",
                    AuditLogControlIds.Mobile2DImageData.State,
                    null,
                    Row.state,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "acceptedByUser",
                    AuditLogControlIds.Mobile2DImageData.AcceptedByUser,
                    null,
                    Row.acceptedByUser,
                    true,
                    auditLogActionId);

                // fiducialTypeFk is a Guid, so this call binds to the Guid? overload, which also
                // passes the raw value to LogItems.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "fiducialTypeFk",
                    AuditLogControlIds.Mobile2DImageData.FiducialTypeFk,
                    null,
                    Row.fiducialTypeFk,
                    true,
                    auditLogActionId);

                // imageScale is a double?, so it uses the object overload. A value of 0.5 is
                // recorded as "0.5" in any culture, and null becomes an empty string.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "imageScale",
                    AuditLogControlIds.Mobile2DImageData.ImageScale,
                    null,
                    Row.imageScale,
                    true,
                    auditLogActionId);

                // imageCaptureFk is a Guid?, so it uses the Guid? overload. A null capture link is
                // recorded as an empty string.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "imageCaptureFk",
                    AuditLogControlIds.Mobile2DImageData.ImageCaptureFk,
                    null,
                    Row.imageCaptureFk,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "modSyncState",
                    AuditLogControlIds.Mobile2DImageData.ModSyncState,
                    null,
                    Row.modSyncState,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "isDeleted",
                    AuditLogControlIds.Mobile2DImageData.IsDeleted,
                    null,
                    Row.isDeleted,
                    true,
                    auditLogActionId);
            }
            else if ((Row == null) ||
                     hardDelete) // Hard delete
            {
                // Hard-delete mode is used for a null Row or when hardDelete is true. Every column
                // is logged with its baseline value as the old value and an empty new value, with
                // logAll true.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "id",
                    AuditLogControlIds.Mobile2DImageData.Id,
                    originalRow.id,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "state",
                    AuditLogControlIds.Mobile2DImageData.State,
                    originalRow.state,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "acceptedByUser",
                    AuditLogControlIds.Mobile2DImageData.AcceptedByUser,
                    originalRow.acceptedByUser,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "fiducialTypeFk",
                    AuditLogControlIds.Mobile2DImageData.FiducialTypeFk,
                    originalRow.fiducialTypeFk,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "imageScale",
                    AuditLogControlIds.Mobile2DImageData.ImageScale,
                    originalRow.imageScale,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "imageCaptureFk",
                    AuditLogControlIds.Mobile2DImageData.ImageCaptureFk,
                    originalRow.imageCaptureFk,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "modSyncState",
                    AuditLogControlIds.Mobile2DImageData.ModSyncState,
                    originalRow.modSyncState,
                    null,
                    true,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "isDeleted",
                    AuditLogControlIds.Mobile2DImageData.IsDeleted,
                    originalRow.isDeleted,
                    null,
                    true,
                    auditLogActionId);
            }
            else
            {
                //Update
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "id",
                    AuditLogControlIds.Mobile2DImageData.Id,
                    originalRow.id,
                    Row.id,
                    false,
                    auditLogActionId);

                // Update mode compares text. For example, state changing from 0 to 1 compares "0"
                // with "1" and adds one item, while an unchanged state adds none.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "state",
                    AuditLogControlIds.Mobile2DImageData.State,
                    originalRow.state,
                    Row.state,
                    false,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "acceptedByUser",
                    AuditLogControlIds.Mobile2DImageData.AcceptedByUser,
                    originalRow.acceptedByUser,
                    Row.acceptedByUser,
                    false,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "fiducialTypeFk",
                    AuditLogControlIds.Mobile2DImageData.FiducialTypeFk,
                    originalRow.fiducialTypeFk,
                    Row.fiducialTypeFk,
                    false,
                    auditLogActionId);

                // Because the comparison is on invariant text, a scale of 1 compared with 1.0
                // renders as "1" both times and logs nothing, and null compared with null also
                // logs nothing.
                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "imageScale",
                    AuditLogControlIds.Mobile2DImageData.ImageScale,
                    originalRow.imageScale,
                    Row.imageScale,
                    false,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "imageCaptureFk",
                    AuditLogControlIds.Mobile2DImageData.ImageCaptureFk,
                    originalRow.imageCaptureFk,
                    Row.imageCaptureFk,
                    false,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "modSyncState",
                    AuditLogControlIds.Mobile2DImageData.ModSyncState,
                    originalRow.modSyncState,
                    Row.modSyncState,
                    false,
                    auditLogActionId);

                AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "isDeleted",
                    AuditLogControlIds.Mobile2DImageData.IsDeleted,
                    originalRow.isDeleted,
                    Row.isDeleted,
                    false,
                    auditLogActionId);
            }
        }

        private void AddAuditItemIfRequired(
            AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            object oldValue,
            object newValue,
            bool logAll,
            Guid? auditLogActionId = null)
        {
            // Null becomes an empty string, and any other value is rendered with invariant culture
            // so that the text comparison does not depend on the thread's culture.
            var oldValueStr = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueStr = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // logAll forces an entry. Otherwise an item is added only when the two strings differ,
            // so equal text means no entry.
            if (logAll || (oldValueStr != newValueStr))
            {
                var logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueStr,
                    newValueStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    null,
                    auditLogActionId);

                auditItems.Add(logItem);
            }
        }

        /// <summary>Required for V.3.x compatibility of Remote processes i.e. ALV</summary>
        private void AddAuditItemIfRequired(
            AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            Guid? oldValue,
            Guid? newValue,
            bool logAll,
            Guid? auditLogActionId = null)
        {
            // Guid and Guid? arguments bind here because Guid? is the more specific parameter
            // type. Besides the text forms, newValue is also handed to LogItems as its eighth
            // argument.
            var oldValueStr = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueStr = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || (oldValueStr != newValueStr))
            {
                var logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueStr,
                    newValueStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId);

                auditItems.Add(logItem);
            }
        }
    }
}
