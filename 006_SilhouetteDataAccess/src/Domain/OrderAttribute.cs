using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Silhouette.AuditLog;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    using System.Security.Claims;
    using Audit;
    using DataAccess.Domain.RowClasses;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Shared.Security;
    using RowClasses;
    using Framework;
    
    /// <summary>
    /// Domain wrapper around one order attribute row. It keeps a snapshot of the row as last loaded
    /// or saved, and uses it to detect changes and to build the audit trail.
    /// </summary>
    public class OrderAttribute : IAttributeDomainObject, IAttribute, IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        private OrderAttribute_rowdata row;
        /// <summary>
        /// This is the snapshot of the row as loaded or last saved. It is null while the object is
        /// new, and the audit code reads that null as "creation".
        /// </summary>
        private OrderAttribute_rowdata originalRow;

        /// <summary>
        /// list of audit items for logging
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private OrderAttribute()
        {
        }

        public Guid OrderId
        {
            get => row.orderFk;
        }

        /// <summary>
        /// The object initializer sets IsNew before Row, so the Row setter sees a new object and
        /// leaves originalRow null. Swapping the two assignments would snapshot the unsaved row and
        /// make the first save audit as an update.
        /// </summary>
        public static OrderAttribute CreateNew(Guid orderId, Guid attributeTypeId, string value)
        {
            return new OrderAttribute {IsNew = true, Row = new OrderAttribute_rowdata {orderFk = orderId, attributeTypeFk = attributeTypeId, value = value}};
        }

        /// <summary>
        /// Rows that come back from the database are wrapped through Load, so each result starts
        /// with a snapshot and is not dirty.
        /// </summary>
        public static List<OrderAttribute> SelectByOrder(Guid orderId, bool includeDeleted = false) => Database.Instance.OrderAttribute.SelectByOrder(orderId, includeDeleted).Select(Load).ToList();

        #region Properties
        public Guid id
        {
            get => row.id;
        }

        public bool isDeleted
        {
            get => row.isDeleted;
        }

        public Guid attributeTypeFk
        {
            get => row.attributeTypeFk;
        }

        public string value
        {
            get => row.value;
            // Only the value can be changed through this class. Any change shows up in IsDirty and
            // in the next audited save, because the snapshot is a separate clone.
            set => row.value = value;
        }

        public Instant serverChangeDate
        {
            get => row.serverChangeDate;
        }
        #endregion

        #region Methods
        public string FormatValue(AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds) => AttributeTypeUtils.FormatValue(value, attributeType, dateFormat, keepImageCapturesAsListOfIds);
        #endregion

        #region IEntity Members
        public Guid Id => Row.id;
        #endregion
        #region ILoggable Members
        public LoggingType LoggingType => LoggingType.OrderAttribute;

        #endregion

        #region IVersioned Members
        /// <summary>
        /// Assigning a row takes a detached clone as the comparison baseline, but only for objects
        /// that already exist. For new objects, and for a null row, the baseline is cleared.
        /// </summary>
        public OrderAttribute_rowdata Row { get => row; internal set { row = value; if (value != null && !IsNew) originalRow = value.Clone(false); else originalRow = null; } }

        public long Version
        {
            // The version is the server change instant counted in ticks since the Unix epoch. One
            // tick is 100 ns, so one second later gives a version 10,000,000 higher.
            get => Row.serverChangeDate.ToUnixTimeTicks();
        }
        #endregion
        #region IDomainObject Members
        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object is always dirty. Otherwise the current row is compared with the snapshot
        /// through the row type's Equals.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

        public static OrderAttribute Load(Guid id) => Load(Database.Instance.OrderAttribute.select(id));

        public static OrderAttribute Load(Guid id, bool includeDeleted) => Load(Database.Instance.OrderAttribute.select(id, includeDeleted));

        /// <summary>
        /// A null row gives null instead of an object, so a missing id yields null from every Load
        /// overload.
        /// </summary>
        public static OrderAttribute Load(OrderAttribute_rowdata row)
        {
            if (row == null)
                return null;

            var ent = new OrderAttribute();
            // IsNew is false here, so the Row setter records the loaded state as the baseline.
            ent.Row = row;
            return ent;
        }

        /// <summary>
        /// Audit items are built and written before the database call, and they are compared
        /// against the snapshot that existed before this save.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.OrderAttribute.insert(Row);
                }
                catch (Exception ex)
                {
                    throw;
                }
                // IsNew is cleared only after the insert returns, so a failed insert leaves the
                // object new and a retry inserts again.
                IsNew = false;
            }
            else
            {
                Database.Instance.OrderAttribute.update(Row);
            }
            // The baseline is refreshed so the next save audits only the changes made after this
            // one.
            originalRow = row.Clone(false);
        }


        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// With logChanges false, the row in memory is left as it is and only the database delete
        /// runs.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // For a soft delete, the flag is set on the in-memory row first, so the update
                // branch of the audit shows isDeleted going from False to True.
                if (!hardDelete)
                    row.isDeleted = true;

                // For a hard delete, every field is logged going from its old value to empty.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            Database.Instance.OrderAttribute.delete(Row.id, hardDelete);
        }
        #endregion

        /// <summary>
        /// Populates the corresponding log audit items.
        /// </summary>
        /// <param name="hardDelete">Indicates whether or not the object has been deleted.</param>
        private void PopulateAuditItems(bool hardDelete)
        {

            // The user set on the current audit context is preferred. The claims of the current
            // principal are used only when no context user is present.
            AuditLogUser auditLogUser = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // The list is cleared so that each save or delete writes only its own entries.
            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            Guid? auditActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var type = AuditLog.GetLoggingType(LoggingType);
            // The row id is used when a row is present, otherwise the snapshot id, so every entry
            // refers to the same object.
            var id = Row != null ? Row.id : originalRow.id;

            // There is no baseline, so the object is being created. Every field is logged from
            // empty to its current value, whether or not it is set.
            if (originalRow is null)
            {

                AddAuditItemIfRequired(auditLogUser, id, type, "id", AuditLogControlIds.OrderAttribute.Id, (Guid?) null, (Guid?) Row.id, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "attributeTypeFk", AuditLogControlIds.OrderAttribute.AttributeTypeFk, (Guid?) null, (Guid?) Row.attributeTypeFk, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "orderFk", AuditLogControlIds.OrderAttribute.OrderFk, (Guid?) null, (Guid?) Row.orderFk, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "value", AuditLogControlIds.OrderAttribute.Value, null, Row.value, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "modSyncState", AuditLogControlIds.OrderAttribute.ModSyncState, null, Row.modSyncState, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "isDeleted", AuditLogControlIds.OrderAttribute.IsDeleted, null, Row.isDeleted, true, auditActionId);
            }
            else if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(auditLogUser, id, type, "id", AuditLogControlIds.OrderAttribute.Id, (Guid?) originalRow.id, (Guid?) null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "attributeTypeFk", AuditLogControlIds.OrderAttribute.AttributeTypeFk, (Guid?) originalRow.attributeTypeFk, (Guid?) null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "orderFk", AuditLogControlIds.OrderAttribute.OrderFk, (Guid?) originalRow.orderFk, (Guid?) null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "value", AuditLogControlIds.OrderAttribute.Value, originalRow.value, null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "modSyncState", AuditLogControlIds.OrderAttribute.ModSyncState, originalRow.modSyncState, null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "isDeleted", AuditLogControlIds.OrderAttribute.IsDeleted, originalRow.isDeleted, null, true,auditActionId);
            }
            else
            {
                AddAuditItemIfRequired(auditLogUser, id, type, "id", AuditLogControlIds.OrderAttribute.Id, (Guid?) originalRow.id, (Guid?) Row.id, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "attributeTypeFk", AuditLogControlIds.OrderAttribute.AttributeTypeFk, (Guid?) originalRow.attributeTypeFk, (Guid?) Row.attributeTypeFk, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "orderFk", AuditLogControlIds.OrderAttribute.OrderFk, (Guid?) originalRow.orderFk, (Guid?) Row.orderFk, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "value", AuditLogControlIds.OrderAttribute.Value, originalRow.value, Row.value, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "modSyncState", AuditLogControlIds.OrderAttribute.ModSyncState, originalRow.modSyncState, Row.modSyncState, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "isDeleted", AuditLogControlIds.OrderAttribute.IsDeleted, originalRow.isDeleted, Row.isDeleted, false,auditActionId);
            }
        
        }

        /// <summary>
        ///  Logs the audit item only if flagged as required.
        /// </summary>
        /// <param name="identity">The user making the item and any other relevant details.</param>
        /// <param name="objectId">The ID of the object that has been updated.</param>
        /// <param name="objectType">The type of the object that has been updated.</param>
        /// <param name="objectProperty">The property of the object that has been updated.</param>
        /// <param name="auditLogControlId">The ID of the control that has been updated.</param>
        /// <param name="oldValue">The original value of the object property.</param>
        /// <param name="newValue">The new value of the object property.</param>
        /// <param name="logAll">Flag used when adding an entire object to the database or when hard deleting.</param>
        /// <param name="auditLogActionId">The ID of the audit log action responsible for this version.</param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Both sides are turned into invariant-culture strings, so a bool always reads True or
            // False and the comparison does not depend on the thread culture. Null becomes an
            // empty string, so a change from null to "" produces no entry.
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

            if (logAll || oldValueString != newValueString)
            {
                // In this overload the typed-value slot is null, while the Guid overload fills it.
                var logItem = new AuditLog.LogItems
                (
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueString,
                    newValueString,
                    SystemClock.Instance.GetCurrentInstant(),
                    null,
                    auditLogActionId
                );

                auditItems.Add(logItem);
            }
        }

        /// <summary>
        ///  Logs the audit item only if flagged as required.
        /// </summary>
        /// <param name="identity">The user making the item and any other relevant details.</param>
        /// <param name="objectId">The ID of the object that has been updated.</param>
        /// <param name="objectType">The type of the object that has been updated.</param>
        /// <param name="objectProperty">The property of the object that has been updated.</param>
        /// <param name="auditLogControlId">The ID of the control that has been updated.</param>
        /// <param name="oldValue">The original value of the object property.</param>
        /// <param name="newValue">The new value of the object property.</param>
        /// <param name="logAll">Flag used when adding an entire object to the database or when hard deleting.</param>
        /// <param name="auditLogActionId">The ID of the audit log action responsible for this version.</param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids are written in their default hyphenated form, and a missing Guid becomes an
            // empty string. Two equal Guids therefore produce no entry unless logAll is set.
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : String.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : String.Empty;

            if (logAll || oldValueString != newValueString)
            {
                var logItem = new AuditLog.LogItems
                (
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueString,
                    newValueString,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId
                );

                auditItems.Add(logItem);
            }
        }


    }
}
