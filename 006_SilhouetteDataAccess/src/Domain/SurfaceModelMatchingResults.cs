/*
 * Wraps one SurfaceModelMatchingResults_rowdata record as a domain object that tracks its own
 * changes and writes audit entries. An instance from CreateNew is flagged new and has no snapshot.
 * An instance from Load keeps a clone of the loaded row in originalRow. Save and Delete first
 * compare row with originalRow in PopulateAuditItems and pass any entries to AuditLog.LogChanges.
 * They then call the Database.Instance table to insert, update or delete, and Save takes a fresh
 * snapshot so the next comparison starts from what was just stored.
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
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    public class SurfaceModelMatchingResults : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Working copy that the getters read, Save writes and a soft Delete marks as deleted.
        /// </summary>
        private SurfaceModelMatchingResults_rowdata row;
        /// <summary>
        /// Baseline as last loaded or saved; while it is null, PopulateAuditItems treats the record
        /// as newly created and logs every field.
        /// </summary>
        private SurfaceModelMatchingResults_rowdata originalRow;

        public Guid SurfaceModelImageSetId => Row.surfaceModelImageSetFk;

        public string Camera => Row.camera;

        public string PointCloud => Row.pointCloud;

        /// <summary>
        /// Builds an unsaved instance. The row field is assigned directly rather than through Row,
        /// so originalRow stays null and IsDirty is true until Save. No id is set here.
        /// </summary>
        public static SurfaceModelMatchingResults CreateNew(Guid surfaceModelImageSetId, string cameraJson, string pointCloudJson)
        {
            return new SurfaceModelMatchingResults
            {
                IsNew = true,
                row = new SurfaceModelMatchingResults_rowdata
                {
                    surfaceModelImageSetFk = surfaceModelImageSetId,
                    camera = cameraJson,
                    pointCloud = pointCloudJson
                }
            };
        }

        /// <summary>
        /// Looks up the results stored for one image set; if the query yields null, Load hands null
        /// back to the caller.
        /// </summary>
        public static SurfaceModelMatchingResults GetByImageSet(Guid imageSetId)
        {
            return Load(Database.Instance.SurfaceModelMatchingResults.SelectByImageSetId(imageSetId));
        }

        #region IDomainObject Implementation

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.SurfaceModelMatchingResults;

        /// <summary>
        /// Assigning a row to an object that is not new stores a clone as the change-detection
        /// baseline. Assigning null, or any row while IsNew is true, clears the baseline so the
        /// next audit logs every field as created. Load depends on IsNew still being false inside
        /// its object initializer.
        /// </summary>
        public SurfaceModelMatchingResults_rowdata Row
        {
            get => row;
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
        /// True for unsaved objects; otherwise it is whatever the row type's Equals reports when
        /// comparing the working row with the snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        #endregion

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static SurfaceModelMatchingResults Load(Guid id)
        {
            return Load(Database.Instance.SurfaceModelMatchingResults.select(id));
        }

        /// <summary>
        /// A null row gives null rather than an empty object; otherwise assigning through Row
        /// records the baseline.
        /// </summary>
        public static SurfaceModelMatchingResults Load(SurfaceModelMatchingResults_rowdata row)
        {
            if (row == null) return null;

            return new SurfaceModelMatchingResults
            {
                Row = row
            };
        }

        /// <summary>
        /// Audit entries are built from the difference between originalRow and row and logged
        /// before the database write; with logChanges false nothing is logged. New objects are
        /// inserted and existing ones updated.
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
                    Database.Instance.SurfaceModelMatchingResults.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // Reached only when insert returns normally, so after a failed insert the object
                // stays new and the next Save tries another insert.
                IsNew = false;
            }
            else
            {
                Database.Instance.SurfaceModelMatchingResults.update(Row);
            }

            // Refreshing the baseline makes IsDirty false and limits a later Save's audit to
            // changes made after this point.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// With logging on, a soft delete first sets isDeleted on the in-memory row so the diff
        /// records that change, while a hard delete logs every field as removed. With logging off,
        /// only the database call runs and the in-memory row keeps its isDeleted value. The
        /// snapshot is not refreshed.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete);

                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // Only the id and the hardDelete flag reach the table call.
            Database.Instance.SurfaceModelMatchingResults.delete(Row.id, hardDelete);
        }

        #region Audit Logging

        /// <summary>
        /// Per-instance buffer; every PopulateAuditItems call clears it first, so it holds only the
        /// entries for the latest Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// The user comes from the current AuditContext, falling back to the claims principal. With
        /// no snapshot every field is logged with an empty old value. With no row, or on a hard
        /// delete, every field is logged with an empty new value. Otherwise only fields whose
        /// string forms differ are logged.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);

            // Row is checked first, so originalRow's id is used only when the working row is gone.
            var objectId = Row != null ? Row.id : originalRow.id;

            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelMatchingResults.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "surfaceModelImageSetFk", AuditLogControlIds.SurfaceModelMatchingResults.SurfaceModelImageSetFk, null, Row.surfaceModelImageSetFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "camera", AuditLogControlIds.SurfaceModelMatchingResults.Camera, null, Row.camera, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "pointCloud", AuditLogControlIds.SurfaceModelMatchingResults.PointCloud, null, Row.pointCloud, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelMatchingResults.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelMatchingResults.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelMatchingResults.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "surfaceModelImageSetFk", AuditLogControlIds.SurfaceModelMatchingResults.SurfaceModelImageSetFk, originalRow.surfaceModelImageSetFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "camera", AuditLogControlIds.SurfaceModelMatchingResults.Camera, originalRow.camera, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "pointCloud", AuditLogControlIds.SurfaceModelMatchingResults.PointCloud, originalRow.pointCloud, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelMatchingResults.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelMatchingResults.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelMatchingResults.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "surfaceModelImageSetFk", AuditLogControlIds.SurfaceModelMatchingResults.SurfaceModelImageSetFk, originalRow.surfaceModelImageSetFk, Row.surfaceModelImageSetFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "camera", AuditLogControlIds.SurfaceModelMatchingResults.Camera, originalRow.camera, Row.camera, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "pointCloud", AuditLogControlIds.SurfaceModelMatchingResults.PointCloud, originalRow.pointCloud, Row.pointCloud, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelMatchingResults.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelMatchingResults.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Both values are formatted with the invariant culture and null becomes an empty string
        /// before comparing, so null and empty count as equal. For example, camera going from null
        /// to "" produces no entry unless logAll is set.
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
        /// Guid arguments such as id and surfaceModelImageSetFk bind to this overload instead of
        /// the object one, because Guid to Guid? is the better conversion. It also stores the new
        /// Guid as newValueObjectId, so a changed surfaceModelImageSetFk records the new image set
        /// id on the entry.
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
