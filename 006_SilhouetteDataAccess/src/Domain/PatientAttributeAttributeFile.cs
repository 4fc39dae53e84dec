/*
 * Represents one link row joining a patient attribute to an attribute file, with change tracking
 * and audited save and delete. Instances come only from CreateNew or the Load methods, because the
 * constructor is private. Loading sets Row, which clones a snapshot into originalRow; Save and
 * Delete compare row with that snapshot to fill auditItems and send them to AuditLog, then write
 * through Database.Instance.PatientAttributeAttributeFile. Save refreshes the snapshot after
 * writing, so each audited save records only what changed since the previous one.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    public class PatientAttributeAttributeFile : Silhouette.DataAccess.Framework.IDomainObject, Silhouette.DataAccess.Framework.ISoftDeletableDomainObject, Silhouette.DataAccess.Framework.IVersioned
    {
        #region Properties
        /// <summary>
        /// Reads and writes the file foreign key on the live row, so a change shows up in IsDirty
        /// and as an attributeFileFk diff in the next audited Save.
        /// </summary>
        public Guid AttributeFileId
        {
            get => Row.attributeFileFk;
            set => Row.attributeFileFk = value;
        }
        /// <summary>
        /// Reused for each audit pass: PopulateAuditItems clears it before filling, so it holds
        /// only the items of the latest Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        #endregion

        #region private by design
        /// <summary>
        /// Private so that every instance is created through CreateNew or Load, which set IsNew and
        /// Row together.
        /// </summary>
        private PatientAttributeAttributeFile()
        {
        }
        #endregion

        #region Statics

        #region GetByPatientAttributeId

        /// <summary>
        /// Wraps each link row returned for the attribute with Load, giving tracked objects whose
        /// snapshot is already taken.
        /// </summary>
        public static IReadOnlyList<PatientAttributeAttributeFile> GetByPatientAttributeId(Guid patientAttributeId)
        {
            return Database.Instance.PatientAttributeAttributeFile.GetByPatientAttributeId(patientAttributeId)
                .Select(Load)
                .ToList();
        }

        #endregion


        #region CreateNew

        /// <summary>
        /// Initializer assignments run in the order written, so IsNew is true when Row is set and
        /// the setter leaves originalRow null; the first audited Save then logs every field as
        /// created. The link row's id is not set here.
        /// </summary>
        public static PatientAttributeAttributeFile CreateNew(Guid patientAttributeId, Guid attributeFileId)
        {
            return new PatientAttributeAttributeFile
            {
                IsNew = true,
                Row = new RowClasses.PatientAttributeAttributeFile_rowdata
                {
                    attributeFileFk = attributeFileId,
                    patientAttributeFk = patientAttributeId,
                }
            };
        }

        #endregion


        #endregion

        #region IDomainObject

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.PatientAttributeAttributeFile;

        /// <summary>
        /// Setting Row on a loaded object clones it into originalRow as the baseline for IsDirty
        /// and auditing; on a new object, or when set to null, the baseline is cleared.
        /// </summary>
        public PatientAttributeAttributeFile_rowdata Row {
						get => row;
						internal set {
                row = value;
								if (value != null && !IsNew)
									originalRow = value.Clone(false);
								else
									originalRow = null;
            }
				}
        private PatientAttributeAttributeFile_rowdata row;
        private PatientAttributeAttributeFile_rowdata originalRow;

        /// <summary>
        /// Follows the server change timestamp as NodaTime Unix ticks, so the version changes
        /// whenever the server updates that timestamp.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

			public bool IsNew {
            get;
						protected set;
				}
				/// <summary>
				/// An unsaved object is always dirty; a loaded one is dirty when its row no longer
				/// equals the snapshot under the row type's Equals.
				/// </summary>
				public bool IsDirty
        {
            get
            {
                bool result = IsNew;
                if (!result)
                    result = !row.Equals(originalRow);

                return result;
            }
        }

        /// <summary>
        /// Guid.Empty is the only value treated as undefined.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        #region Load

        /// <summary>
        /// Looks up the row by id through the data layer's select and wraps it; a null row gives a
        /// null result.
        /// </summary>
        public static PatientAttributeAttributeFile Load(Guid id)
        {
            return PatientAttributeAttributeFile.Load(((IDataAccessBase<PatientAttributeAttributeFile_rowdata>)Database.Instance.PatientAttributeAttributeFile).select(id));
        }

        /// <summary>
        /// Returns null for a null row. IsNew is still false inside the initializer, so the Row
        /// setter records the snapshot here.
        /// </summary>
        public static PatientAttributeAttributeFile Load(PatientAttributeAttributeFile_rowdata row)
        {
            if (row == null)
                return null;

            var patientAttributeAttributeFile = new PatientAttributeAttributeFile { Row = row };
            return patientAttributeAttributeFile;
        }

        #endregion

        /// <summary>
        /// Audit first, then write: items come from the snapshot-versus-row difference and are
        /// logged before the insert or update runs.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems();
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // Insert runs once; clearing IsNew afterwards routes later Saves to update.
            if (IsNew)
            {
                try
                {
                    Database.Instance.PatientAttributeAttributeFile.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                IsNew = false;
            }
            else
            {
                Database.Instance.PatientAttributeAttributeFile.update(Row);
            }

            // Refreshing the snapshot after the write makes the object clean again and moves later
            // audits into diff mode.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Overload that always writes audit entries.
        /// </summary>
        public void Delete(bool hardDelete)
        {
						Delete(hardDelete, true);
				}

				/// <summary>
				/// With logging on, a soft delete sets isDeleted on the live row before auditing so
				/// the diff captures the flag change, and a hard delete logs all fields as removed.
				/// Only the id and hardDelete reach the data layer's delete.
				/// </summary>
				public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }
                this.PopulateAuditItems(hardDelete: hardDelete);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            ((IDataAccessBase<PatientAttributeAttributeFile_rowdata>)Database.Instance.PatientAttributeAttributeFile).delete(this.Row.id, hardDelete);
        }


        /// <summary>
        /// Covers id, patientAttributeFk, attributeFileFk, isDeleted and modSyncState. With no
        /// snapshot each field is logged with an empty old value; when Row is null or a hard delete
        /// is under way each old value is logged with an empty new one; otherwise only fields whose
        /// string forms differ are kept.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete = false)
        {
            // Falls back from the audit context's user to the current claims principal.
            var identity = Silhouette.DataAccess.Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();

            // With neither row present there is nothing to log, and the cleared list makes the
            // callers skip AuditLog.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            // Stays null when there is no audit context or action, and is passed on to each item
            // as null.
            Guid? auditLogActionId = Silhouette.DataAccess.Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // Falls back to the snapshot's id so removal entries still name the object when Row is
            // null.
            var objectId = this.Row != null
                ? this.Row.id
                : this.originalRow.id;

            // Creation mode: every field is logged with logAll true because no earlier state
            // exists.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.Id, default(Guid?), this.Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.patientAttributeFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.PatientAttributeFk, default(Guid?), this.Row.patientAttributeFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.attributeFileFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.AttributeFileFk, default(Guid?), this.Row.attributeFileFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);

                return;
            }

            // Removal mode: snapshot values on the old side, empty on the new side, all fields
            // logged.
            if (this.Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.Id, this.originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.patientAttributeFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.PatientAttributeFk, this.originalRow.patientAttributeFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.attributeFileFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.AttributeFileFk, this.originalRow.attributeFileFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);

                return;
            }

            // Worked case: after changing AttributeFileId on a loaded link and saving, only the
            // attributeFileFk strings differ, so only that item is kept.
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.patientAttributeFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.PatientAttributeFk, this.originalRow.patientAttributeFk, this.Row.patientAttributeFk, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.attributeFileFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.AttributeFileFk, this.originalRow.attributeFileFk, this.Row.attributeFileFk, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.PatientAttributeAttributeFile.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
        }

        /// <summary>
        /// Used for isDeleted and the other non-Guid fields: values are compared as
        /// invariant-culture strings, so false to true becomes "False" to "True", and null counts
        /// as an empty string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId,
            object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var sOldValue = (oldValue != null) ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var sNewValue = (newValue != null) ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || sOldValue != sNewValue)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty,
                    sOldValue, sNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                auditItems.Add(item);
            }
        }

        /// <summary>
        /// Picked for id and the two foreign keys: an empty string stands for no value, and the
        /// nullable new value is passed to LogItems along with its string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId,
            Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var sOldValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var sNewValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || sOldValue != sNewValue)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty,
                    sOldValue, sNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(item);
            }
        }

        #endregion
    }
}
