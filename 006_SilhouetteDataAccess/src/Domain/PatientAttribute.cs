/*
 * Wraps one patient attribute row (a value of an attribute type, linked to a patient note) as a
 * domain object that tracks its own changes and writes them to the database and the audit log.
 * Static methods fetch rows through Database.Instance.PatientAttribute and wrap them with
 * Load(row), while CreateNew builds an unsaved object. Setting Row on a loaded object clones it
 * into originalRow, and both IsDirty and PopulateAuditItems compare the live row against that
 * snapshot. Save and Delete first fill the shared auditItems list and hand it to AuditLog, then
 * call the data layer. Save then re-takes the snapshot, so the next comparison starts from the
 * saved state.
 */
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    public class PatientAttribute : IAttributeDomainObject
    {
        #region Statics

        #region Load

        /// <summary>
        /// Fetches the row through the data layer's select overload that honours includeDeleted,
        /// then wraps it with Load(row), so a null row from select gives a null result.
        /// </summary>
        public static PatientAttribute Load(Guid id, bool includeDeleted)
        {
            return PatientAttribute.Load(((IDataAccessBase<PatientAttribute_rowdata>)Database.Instance.PatientAttribute).select(id, includeDeleted));
        }

        #endregion

        #region Create New

        /// <summary>
        /// Builds an unsaved object that holds only the two foreign keys; the caller fills value
        /// and the other fields before Save.
        /// </summary>
        public static PatientAttribute CreateNew(Guid patientNoteId, Guid attributeTypeId)
        {
            PatientAttribute val = new PatientAttribute();
            // Must run before Row is assigned: with IsNew already true the Row setter leaves
            // originalRow null, so IsDirty is true and the first audited Save logs every field as
            // created instead of diffing against a blank row.
            val.IsNew = true;
            val.Row = new PatientAttribute_rowdata();
            val.Row.patientNoteFk = new Guid?(patientNoteId);
            val.Row.attributeTypeFk = attributeTypeId;
            return val;
        }

        #endregion

        #region Select By Patient

        /// <summary>
        /// Returns raw rows rather than domain objects, so these results have no change tracking or
        /// audited Save.
        /// </summary>
        public static List<PatientAttribute_rowdata> SelectByPatient(Guid patientId)
        {
            return Database.Instance.PatientAttribute.SelectByPatient(patientId);
        }

        #endregion

        #region Select By PatientNote

        /// <summary>
        /// Each row from the data layer is wrapped through Load, giving loaded objects whose
        /// snapshot is already taken.
        /// </summary>
        public static IReadOnlyList<PatientAttribute> SelectByPatientNote(Guid patientNoteId)
        {
            return Database.Instance.PatientAttribute.SelectByPatientNote(patientNoteId).Select(Load).ToList();
        }

        #endregion

        #region Select Values By Patient

        /// <summary>
        /// Maps each attribute type id to the raw stored value for one patient, without
        /// FormatValue. Dictionary.Add throws ArgumentException if two of the patient's rows share
        /// an attribute type.
        /// </summary>
        public static Dictionary<Guid, string> SelectValuesByPatient(Guid patientId)
        {
            Dictionary<Guid, string> dictionary = new Dictionary<Guid, string>();
            foreach (PatientAttribute_rowdata item in Database.Instance.PatientAttribute.SelectByPatient(patientId))
            {
                dictionary.Add(item.attributeTypeFk, item.value);
            }
            return dictionary;
        }

        #endregion

        #endregion

        #region Properties

        public Guid id
        {
            get => row.id;
            set => row.id = value;
        }

        public bool isDeleted
        {
            get => row.isDeleted;
            set => row.isDeleted = value;
        }

        public Guid attributeTypeFk
        {
            get => row.attributeTypeFk;
            set => row.attributeTypeFk = value;
        }

        public Instant serverChangeDate => row.serverChangeDate;

        public string value
        {
            get => row.value;
            set => row.value = value;
        }

        /// <summary>
        /// For every data type except UserList, the string in value is formatted by
        /// AttributeTypeUtils using dateFormat and the image-capture flag. For UserList, value is
        /// ignored and the text is built from the PatientAttributeUserList records fetched for this
        /// attribute's Id on each call.
        /// </summary>
        public string FormatValue(AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds)
        {
            if (attributeType.dataType != (int)DataTypes.AttributeTypeDataType.UserList)
            {
                return AttributeTypeUtils.FormatValue(value, attributeType, dateFormat, keepImageCapturesAsListOfIds);
            }
            IReadOnlyList<PatientAttributeUserList> byPatientAttributeId = PatientAttributeUserList.GetByPatientAttributeId(Id);
            return AttributeTypeUtils.FormatUserList(byPatientAttributeId);
        }

        #endregion

        #region IAttributeDomainObject

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.PatientAttribute;

        /// <summary>
        /// Assigning Row resets change tracking. On a loaded object the new row is cloned into
        /// originalRow as the baseline for IsDirty and the audit diff; on a new object, or when Row
        /// is set to null, the baseline is cleared.
        /// </summary>
        public PatientAttribute_rowdata Row {
						get => row;
						internal set {
                row = value;
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
								else
									originalRow = null;
            }
				}
        /// <summary>
        /// row is the live data that the property wrappers read and write; originalRow is the last
        /// loaded or saved copy and stays null on a new object until its first Save.
        /// </summary>
        private PatientAttribute_rowdata row;
        private PatientAttribute_rowdata originalRow;

			/// <summary>
			/// Server change time as NodaTime Unix ticks (100 ns units since the Unix epoch), so
			/// each server-side change of that timestamp gives a new version number.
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
        /// Guid.Empty is the only value treated as an unassigned id.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        #region Load

        public static PatientAttribute Load(Guid id)
        {
            return PatientAttribute.Load(((IDataAccessBase<PatientAttribute_rowdata>)Database.Instance.PatientAttribute).select(id));
        }

        /// <summary>
        /// Null in gives null out, which is how the Guid loaders report a missing row. The
        /// initializer runs while IsNew is still false, so the Row setter takes the snapshot that
        /// later edits are compared against.
        /// </summary>
        public static PatientAttribute Load(PatientAttribute_rowdata row)
        {
            if (row == null)
                return null;

            var patientAttribute = new PatientAttribute() { Row = row };
            return patientAttribute;
        }

        #endregion


        /// <summary>
        /// Audit items are built from the difference between originalRow and row and logged before
        /// the insert or update, so the snapshot must still hold the pre-edit state when Save is
        /// called.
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

            // Insert runs once per instance; clearing IsNew afterwards routes later Saves on the
            // same object to update.
            if (IsNew)
            {
                try
                {
                    Database.Instance.PatientAttribute.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                IsNew = false;
            }
            else
            {
                Database.Instance.PatientAttribute.update(Row);
            }

            // Re-taking the snapshot after the write makes IsDirty false and moves later audits
            // from creation mode into diff mode, so the next audited Save logs only fields changed
            // after this one.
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
				/// With logging on, a soft delete first sets isDeleted on the live row so the audit
				/// diff records the flag going from False to True, while a hard delete logs every
				/// field as removed. Either way the data layer's delete receives the id and the
				/// hardDelete flag; Save is not called here.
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
            ((IDataAccessBase<PatientAttribute_rowdata>)Database.Instance.PatientAttribute).delete(this.Row.id, hardDelete);
        }
        /// <summary>
        /// Shared scratch list: PopulateAuditItems clears and refills it on every call, and Save
        /// and Delete pass it to AuditLog.LogChanges right after filling it.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        /// <summary>
        /// Covers id, attributeTypeFk, value, modSyncState, isDeleted and patientNoteFk in one of
        /// three modes: creation when there is no snapshot, removal when Row is null or a hard
        /// delete is under way, and otherwise a field-by-field diff that keeps only changed fields.
        /// For example, a soft delete of a loaded attribute with no other edits yields a single
        /// isDeleted item from False to True.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete = false)
        {
            // The user from the current AuditContext takes priority; the current claims principal
            // is used when there is no context or no user.
            var identity = Silhouette.DataAccess.Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();

            // Nothing to compare when both rows are null, so the list stays empty and the callers
            // skip logging.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            Guid? auditLogActionId = Silhouette.DataAccess.Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // Taken from the live row when present, else from the snapshot, so removal entries
            // still name the object when Row is null.
            var objectId = this.Row != null
                ? this.Row.id
                : this.originalRow.id;

            // No snapshot means the object was never loaded or saved, so each field is logged with
            // logAll true and an empty old value.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.Id, default(Guid?), this.Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.attributeTypeFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.AttributeTypeFk, default(Guid?), this.Row.attributeTypeFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.value), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.Value, null, this.Row.value, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.patientNoteFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.PatientNoteFk, default(Guid?), this.Row.patientNoteFk, true, auditLogActionId);

                return;
            }

            // Removal mode: old values come from the snapshot, new values are empty, and every
            // field is logged even if unchanged.
            if (this.Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.Id, this.originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.attributeTypeFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.AttributeTypeFk, this.originalRow.attributeTypeFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.value), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.Value, this.originalRow.value, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.patientNoteFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.PatientNoteFk, this.originalRow.patientNoteFk, default(Guid?), true, auditLogActionId);

                return;
            }

            // Diff mode passes logAll false, so a field whose string form is the same before and
            // after produces no item.
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.attributeTypeFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.AttributeTypeFk, this.originalRow.attributeTypeFk, this.Row.attributeTypeFk, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.value), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.Value, this.originalRow.value, this.Row.value, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, loggingType, nameof(Row.patientNoteFk), Silhouette.AuditLog.AuditLogControlIds.PatientAttribute.PatientNoteFk, this.originalRow.patientNoteFk, this.Row.patientNoteFk, false, auditLogActionId);
        }

        /// <summary>
        /// Used for non-Guid fields such as the string value and the bool isDeleted: both sides
        /// become invariant-culture strings with null turned into an empty string, so in diff mode
        /// a change from null to an empty string is not logged. Each kept item is stamped with the
        /// current instant.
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
        /// Guid overload, picked for id and the foreign keys: null becomes an empty string and a
        /// value uses Guid.ToString. Unlike the object overload, the typed new value is also passed
        /// to LogItems.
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
