/*
 * Wraps one row holding a string value that is tied to a wound state and an attribute type. The
 * object tracks whether it is new and keeps a cloned snapshot of the row for change detection and
 * auditing. Rows fetched through Database.Instance.WoundStateAttribute go through Load, which
 * takes the snapshot; CreateNew builds an unsaved row without one. Save and Delete fill the shared
 * auditItems list by comparing the row with the snapshot, log the entries, and then call the
 * data-access layer; Save then refreshes the snapshot. FormatValue hands the stored string to
 * AttributeTypeUtils for display.
 */
using Silhouette.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.AuditLog;
using NodaTime;
using SystemTime = Silhouette.Common.Util.SystemTime;
using System.Diagnostics.Contracts;
using System.Data;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Security.Claims;
using System.Globalization;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Audit;

namespace Silhouette.DataAccess.Domain
{
    public class WoundStateAttribute : IAttributeDomainObject, IAttribute, IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Live row that Value and value edit in place and that Save writes.
        /// </summary>
        private WoundStateAttribute_rowdata row;
        /// <summary>
        /// Snapshot taken on load and after each Save; null while the object has never been
        /// persisted.
        /// </summary>
        private WoundStateAttribute_rowdata originalRow;
        /// <summary>
        /// Rebuilt from scratch on every audit pass, then handed to AuditLog.LogChanges.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Private, so every instance has a row set by CreateNew or Load.
        /// </summary>
        private WoundStateAttribute()
        {
        }

        public Guid AttributeTypeId => Row.attributeTypeFk;

        public Guid WoundStateId => Row.woundStateFk;

        /// <summary>
        /// Writes straight into the row; the change shows in IsDirty and is audited at the next
        /// logged Save.
        /// </summary>
        public string Value
        {
            get
            {
                return this.Row.value;
            }
            set
            {
                this.Row.value = value;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this.Row.isDeleted;
            }
        }

        /// <summary>
        /// The row field is set directly, so no snapshot exists and the first audited Save logs all
        /// six fields as created. Unlike WoundState.CreateNew, no change date is stamped here.
        /// </summary>
        public static WoundStateAttribute CreateNew(Guid attributeTypeId, Guid woundStateId, string value)
        {
            return new WoundStateAttribute
            {
                IsNew = true,
                row = new WoundStateAttribute_rowdata
                {
                    attributeTypeFk = attributeTypeId,
                    woundStateFk = woundStateId,
                    value = value
                }
            };
        }

        /// <summary>
        /// Each row is wrapped by Load and so gets its own snapshot; includeDeleted is forwarded to
        /// the query.
        /// </summary>
        public static List<WoundStateAttribute> SelectByWoundState(Guid woundStateId, bool includeDeleted = false)
        {
            return Database.Instance.WoundStateAttribute.SelectByWoundState(woundStateId, includeDeleted).Select(Load).ToList();
        }

        public static WoundStateAttribute Load(Guid id, bool includeDeleted)
        {
            return Load(((IDataAccessBase<WoundStateAttribute_rowdata>)Database.Instance.WoundStateAttribute).select(id, includeDeleted));
        }

        /// <summary>
        /// These lower-case members read the same row fields as Id, IsDeleted and Value, and the
        /// value setter writes the same field as the Value setter.
        /// </summary>
        public Guid id => Row.id;
        public bool isDeleted => Row.isDeleted;
        public Guid attributeTypeFk => Row.attributeTypeFk;
        public string value
        {
            get => Row.value;
            set
            {
                Row.value = value;
            }
        }
        public Instant serverChangeDate => Row.serverChangeDate;

        /// <summary>
        /// Passes the raw stored string, along with the caller's attribute type, date format and
        /// image-capture flag, to AttributeTypeUtils.
        /// </summary>
        public string FormatValue(AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds)
        {
            return AttributeTypeUtils.FormatValue(this.value, attributeType, dateFormat, keepImageCapturesAsListOfIds);
        }

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.WoundStateAttribute;

        /// <summary>
        /// A non-null row set on an object that is not new is cloned into the snapshot. A null row,
        /// or any row set while IsNew is true, clears the snapshot, and the next audit then logs
        /// every field as created.
        /// </summary>
        public WoundStateAttribute_rowdata Row
        {
            get
            {
                return row;
            }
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
        /// Server change instant in 100-nanosecond ticks since the Unix epoch.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// True for any new object; otherwise it relies on the row type's Equals comparison with
        /// the snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static WoundStateAttribute Load(Guid id)
        {
            return Load(((IDataAccessBase<WoundStateAttribute_rowdata>)Database.Instance.WoundStateAttribute).select(id));
        }

        /// <summary>
        /// A null row yields null. Otherwise the Row setter runs while IsNew is false, so the
        /// snapshot is taken.
        /// </summary>
        public static WoundStateAttribute Load(WoundStateAttribute_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            return new WoundStateAttribute { Row = row };
        }

        /// <summary>
        /// Auditing must precede the write and the snapshot refresh, because the comparison needs
        /// the pre-save snapshot. The insert happens only once, after which IsNew is false and
        /// later saves update.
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
                Database.Instance.WoundStateAttribute.insert(Row);
                IsNew = false;
            }
            else
            {
                Database.Instance.WoundStateAttribute.update(Row);
            }
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// For a logged soft delete the flag is set in memory first, so the audit records isDeleted
        /// changing. A hard delete logs each snapshot value against an empty new value. The
        /// data-access delete gets only the id and the flag.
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
            ((IDataAccessBase<WoundStateAttribute_rowdata>)Database.Instance.WoundStateAttribute).delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The ambient AuditContext user takes precedence over the claims principal.
            AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            if (Row == null && originalRow == null)
            {
                return;
            }
            Guid? actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            Guid objectId = Row != null ? Row.id : originalRow.id;

            // Creation branch: all six fields are logged with empty old values, whether or not
            // they hold defaults.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.WoundStateAttribute.Id, null, (Guid?)Row.id, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.WoundStateAttribute.IsDeleted, null, (object)Row.isDeleted, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.WoundStateAttribute.ModSyncState, null, (object)Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "value", AuditLogControlIds.WoundStateAttribute.Value, null, (object)Row.value, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "attributeTypeFk", AuditLogControlIds.WoundStateAttribute.AttributeTypeFk, null, (Guid?)Row.attributeTypeFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "woundStateFk", AuditLogControlIds.WoundStateAttribute.WoundStateFk, null, (Guid?)Row.woundStateFk, true, actionId);
                return;
            }

            // Deletion branch: old values come from the snapshot and new values are empty.
            if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.WoundStateAttribute.Id, (Guid?)originalRow.id, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.WoundStateAttribute.IsDeleted, (object)originalRow.isDeleted, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.WoundStateAttribute.ModSyncState, (object)originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "value", AuditLogControlIds.WoundStateAttribute.Value, (object)originalRow.value, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "attributeTypeFk", AuditLogControlIds.WoundStateAttribute.AttributeTypeFk, (Guid?)originalRow.attributeTypeFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "woundStateFk", AuditLogControlIds.WoundStateAttribute.WoundStateFk, (Guid?)originalRow.woundStateFk, null, true, actionId);
                return;
            }

            // Update branch: only fields whose rendered text differs produce entries. A value
            // changing from "3" to "4" logs one entry, while null and an empty string count as
            // equal.
            AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.WoundStateAttribute.Id, (Guid?)originalRow.id, (Guid?)Row.id, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.WoundStateAttribute.IsDeleted, (object)originalRow.isDeleted, (object)Row.isDeleted, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.WoundStateAttribute.ModSyncState, (object)originalRow.modSyncState, (object)Row.modSyncState, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "value", AuditLogControlIds.WoundStateAttribute.Value, (object)originalRow.value, (object)Row.value, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "attributeTypeFk", AuditLogControlIds.WoundStateAttribute.AttributeTypeFk, (Guid?)originalRow.attributeTypeFk, (Guid?)Row.attributeTypeFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "woundStateFk", AuditLogControlIds.WoundStateAttribute.WoundStateFk, (Guid?)originalRow.woundStateFk, (Guid?)Row.woundStateFk, false, actionId);
        }

        /// <summary>
        /// Null renders as an empty string; other values are formatted with the invariant culture.
        /// The entry carries no typed value.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldText = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newText = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId));
            }
        }

        /// <summary>
        /// Used for Guid? fields; the new Guid is attached to the entry alongside its
        /// default-format text.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldText = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newText = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId));
            }
        }
    }
}
