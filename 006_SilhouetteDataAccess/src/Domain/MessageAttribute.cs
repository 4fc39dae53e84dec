/*
 * Wraps one attribute row attached to a message and keeps a clone of it for dirty checks and audit
 * comparisons. The private constructor means instances come either from CreateNew (new, unsaved,
 * with no snapshot) or from Load and SelectByMessageId (loaded, with a snapshot). Save and Delete
 * build audit entries from the row and snapshot when asked to, send them through AuditLog, and
 * then write through Database.Instance.MessageAttribute. FormatValue hands the raw string value to
 * AttributeTypeUtils for display.
 */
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
    public class MessageAttribute : IAttributeDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Cleared and refilled on each PopulateAuditItems call, so entries never carry over
        /// between saves.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region Member variables
        private MessageAttribute_rowdata row = null;
        /// <summary>
        /// Null while the attribute is new, and the audit code reads that as a creation.
        /// </summary>
        private MessageAttribute_rowdata originalRow = null;
        #endregion

        /// <summary>
        /// Private to force use of the factory methods
        /// </summary>
        private MessageAttribute()
        {

        }

        /// <summary>
        /// Exposes the message foreign key as a Guid.
        /// </summary>
        public Guid MessageId => row.messageFk;

        public static MessageAttribute CreateNew(Guid messageId, Guid attributeTypeId, string value)
        {
            // Object initializer assignments run in the order written, so IsNew is true before the
            // Row setter runs and no snapshot is taken. The row id is not set here.
            return new MessageAttribute {
                IsNew = true, 
                Row = new MessageAttribute_rowdata
                {
                    messageFk = messageId,
                    attributeTypeFk = attributeTypeId,
                    value = value
                }
            };
        }

        public static List<MessageAttribute> SelectByMessageId(Guid messageId, bool includeDeleted = false)
        {
            // Deleted attributes are left out unless requested. Each row is wrapped through
            // Load(row), so every result has a snapshot.
            return Database.Instance.MessageAttribute.SelectByMessageId(messageId, includeDeleted).Select(Load).ToList();
        }

        /// <summary>
        /// Load attribute by Id
        /// </summary>
        public static MessageAttribute Load(Guid id, bool includeDeleted)
        {
            // Returns null when the select finds no row.
            return Load(Database.Instance.MessageAttribute.select(id, includeDeleted));
        }



        #region Properties

        /// <summary>
        /// Returns the same value as Id below. Both read the row id.
        /// </summary>
        public Guid id => row.id;
        public bool isDeleted => row.isDeleted;

        public Guid attributeTypeFk => row.attributeTypeFk;
        public string value
        {
            get
            {
                return row.value;
            }
            set
            {
                // Writes straight into the live row. A changed value makes IsDirty true and
                // produces an audit entry on the next logged Save.
                row.value = value;
            }
        }

        // ReSharper disable once InconsistentNaming
        public NodaTime.Instant serverChangeDate => row.serverChangeDate;

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.MessageAttribute;

        public MessageAttribute_rowdata Row
        {
            get
            {
                return row;
            }
            // IsNew must be set before assignment. A non-new row is cloned as the snapshot, while
            // a new or null row clears it.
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
        /// serverChangeDate is a NodaTime Instant. ToUnixTimeTicks counts 100-nanosecond ticks
        /// since the Unix epoch, so a later server change gives a larger version.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// Always true while new. Otherwise the result depends on MessageAttribute_rowdata's Equals
        /// against the snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        #endregion

        #region User Actions

        public string FormatValue(AttributeType_rowdata attributeType, string dateFormat,
            bool keepImageCapturesAsListOfIds)
        {
            // Passes the current raw value together with the attribute type row, date format and
            // image-capture flag. The formatting rules live entirely in AttributeTypeUtils.
            return AttributeTypeUtils.FormatValue(value, attributeType, dateFormat, keepImageCapturesAsListOfIds);
        }

        public static bool IsUndefinedId(Guid id)
        {
            // True only for Guid.Empty.
            return id.Equals(Guid.Empty);
        }

        public static MessageAttribute Load(Guid id)
        {
            return Load(Database.Instance.MessageAttribute.select(id));
        }

        public static MessageAttribute Load(MessageAttribute_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            var attribute = new MessageAttribute();
            attribute.Row = row;
            return attribute;
        }

        /// <summary>
        /// Auditing runs before the database write, so a failing insert or update still leaves the
        /// entries logged. After a successful write the snapshot is refreshed.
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
                Database.Instance.MessageAttribute.insert(Row);
                // Cleared only after insert returns, so a failed insert keeps the attribute new.
                IsNew = false;
            }
            else
            {
                Database.Instance.MessageAttribute.update(Row);
            }

            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// For a soft delete with logging on, isDeleted is set before the comparison, producing an
        /// isDeleted False-to-True entry. Without logging, the local flag is not touched.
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

            // The delete sends only the id and flag, and leaves the local row and snapshot
            // unchanged.
            Database.Instance.MessageAttribute.delete(Row.id, hardDelete);
        }
        #endregion

        #region Auditing

        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the AuditContext user and falls back to the current claims principal.
            AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipalExtensions.GetAuditLogUser(ClaimsPrincipal.Current);
            auditItems.Clear();
            if (Row == null && originalRow == null)
            {
                return;
            }

            Guid? actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(LoggingType);
            // Taken from the live row, or from the snapshot when the row is null.
            Guid objectId = Row != null ? Row.id : originalRow.id;

            if (originalRow == null)
            {
                // Newly created: log every field as added
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.MessageAttribute.Id, null, Row.id, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "attributeTypeFk", AuditLogControlIds.MessageAttribute.AttributeTypeFk, null, Row.attributeTypeFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "messageFk", AuditLogControlIds.MessageAttribute.MessageFk, null, Row.messageFk, true, actionId);
                // The string value goes through the object overload, while the Guid keys take the
                // Guid? overload, which also records the new Guid.
                AddAuditItemIfRequired(user, objectId, objectType, "value", AuditLogControlIds.MessageAttribute.Value, null, Row.value, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.MessageAttribute.ModSyncState, null, (object)Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.MessageAttribute.IsDeleted, null, (object)Row.isDeleted, true, actionId);
                return;
            }

            // A hard delete logs every snapshot field with an empty new value, even though the row
            // is still present.
            if (Row == null || hardDelete)
            {
                // Removed: log every field as cleared
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.MessageAttribute.Id, originalRow.id, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "attributeTypeFk", AuditLogControlIds.MessageAttribute.AttributeTypeFk, originalRow.attributeTypeFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "messageFk", AuditLogControlIds.MessageAttribute.MessageFk, originalRow.messageFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "value", AuditLogControlIds.MessageAttribute.Value, originalRow.value, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.MessageAttribute.ModSyncState, (object)originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.MessageAttribute.IsDeleted, (object)originalRow.isDeleted, null, true, actionId);
                return;
            }

            // Updated: log only the fields that changed
            AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.MessageAttribute.Id, originalRow.id, Row.id, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "attributeTypeFk", AuditLogControlIds.MessageAttribute.AttributeTypeFk, originalRow.attributeTypeFk, Row.attributeTypeFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "messageFk", AuditLogControlIds.MessageAttribute.MessageFk, originalRow.messageFk, Row.messageFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "value", AuditLogControlIds.MessageAttribute.Value, originalRow.value, Row.value, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.MessageAttribute.ModSyncState, (object)originalRow.modSyncState, (object)Row.modSyncState, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.MessageAttribute.IsDeleted, (object)originalRow.isDeleted, (object)Row.isDeleted, false, actionId);
        }

        /// <summary>
        /// Null becomes an empty string, and other values are formatted with the invariant culture.
        /// The entry's extra value is null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
            Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldText = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newText = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText,
                    NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId));
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
            Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids use their default hyphenated text, and an absent value becomes an empty
            // string. The new Guid itself is also stored on the entry.
            string oldText = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newText = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText,
                    NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId));
            }
        }

        #endregion
    }
}
