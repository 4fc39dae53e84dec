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
    /// Domain wrapper around one link between an order and an assessment series. It uses the same
    /// snapshot, dirty-check and audit rules as OrderAttribute.
    /// </summary>
    public class OrderSeries : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        #region DomainObject Helpers
        private OrderSeries_rowdata row;
        /// <summary>
        /// This is the baseline for change detection. It is null for objects that are new and not
        /// yet saved, and the audit code treats that as creation.
        /// </summary>
        private OrderSeries_rowdata originalRow;
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        #endregion
        #region Properties

        public Guid OrderId
        {
            get => Row.orderFk;
        }

        public Guid AssessmentId
        {
            // The assessment id is the row's series key, so an assessment id here is the same
            // value as seriesId in CreateNew and SelectLatestBySeriesId.
            get => Row.seriesFk;
        }

        public bool IsDeleted
        {
            get => row.isDeleted;
        }

        public Instant ServerChangeDate
        {
            get => row.serverChangeDate;
        }

        #endregion

        #region Methods

        public static int CountForOrder(Guid orderId) => Database.Instance.OrderSeries.CountForOrder(orderId);

        #endregion

        #region IEntity Members
        public Guid Id => Row.id;
        #endregion
        #region ILoggable Members
        public LoggingType LoggingType => LoggingType.OrderSeries;

        #endregion

        #region IVersioned Members
        /// <summary>
        /// Assigning a row clones it as the baseline only when the object is not new. Otherwise the
        /// baseline is cleared.
        /// </summary>
        public OrderSeries_rowdata Row { get => row; internal set { row = value; if (value != null && !IsNew) originalRow = value.Clone(false); else originalRow = null; } }

        public long Version
        {
            // The version counts ticks of 100 ns since the Unix epoch. A change date one
            // millisecond later gives a version 10,000 higher.
            get => Row.serverChangeDate.ToUnixTimeTicks();
        }
        #endregion
        #region IDomainObject Members
        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object is always dirty. An existing one is dirty when its row no longer equals the
        /// snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

        public static OrderSeries CreateNew(Guid orderId, Guid seriesId)
        {
            // IsNew is assigned before Row, so the setter leaves the baseline null. That keeps the
            // first save audited as a creation.
            return new OrderSeries {IsNew = true, Row = new OrderSeries_rowdata {orderFk = orderId, seriesFk = seriesId}};
        }

        public static List<OrderSeries> SelectByOrderAndAssessment(Guid orderId, Guid assessmentId, bool includeDeleted = false) => Database.Instance.OrderSeries.SelectByOrderAndAssessment(orderId, assessmentId, includeDeleted).Select(Load).ToList();

        /// <summary>
        /// A missing row gives null here rather than throwing, because Load returns null for a null
        /// row.
        /// </summary>
        public static OrderSeries SelectLatestBySeriesId(Guid seriesId, bool includeDeleted = false) => Load(Database.Instance.OrderSeries.SelectLatestBySeriesId(seriesId, includeDeleted));

        public static OrderSeries Load(Guid id) => Load(Database.Instance.OrderSeries.select(id));

        public static OrderSeries Load(Guid id, bool includeDeleted) => Load(Database.Instance.OrderSeries.select(id, includeDeleted));

        public static List<OrderSeries> SelectByOrderId(Guid orderId, bool includeDeleted = false) => Database.Instance.OrderSeries.SelectByOrderId(orderId,includeDeleted).Select(Load).ToList();

        /// <summary>
        /// A null row yields null. Otherwise IsNew stays false, so the setter snapshots the loaded
        /// state.
        /// </summary>
        public static OrderSeries Load(OrderSeries_rowdata row)
        {
            if (row == null)
                return null;

            var ent = new OrderSeries();
            ent.Row = row;
            return ent;
        }

        /// <summary>
        /// The audit entries are written first, comparing against the pre-save baseline, and then
        /// the row is inserted or updated.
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
                    Database.Instance.OrderSeries.insert(Row);
                }
                catch (Exception ex)
                {
                    throw;
                }
                // IsNew is cleared only after a successful insert, so later saves take the update
                // path.
                IsNew = false;
            }
            else
            {
                Database.Instance.OrderSeries.update(Row);
            }
            // The baseline is refreshed so the next audited save compares against what was just
            // stored.
            originalRow = row.Clone(false);
        }


        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// When logChanges is false, only the database delete runs and the in-memory row is not
        /// touched.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // For a soft delete, the flag is set on the row before auditing, so the diff
                // records isDeleted changing from False to True.
                if (!hardDelete)
                    row.isDeleted = true;

                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            Database.Instance.OrderSeries.delete(Row.id, hardDelete);
        }
        #endregion

        /// <summary>
        /// Populates the corresponding log audit items.
        /// </summary>
        /// <param name="hardDelete">Indicates whether or not the object has been deleted.</param>
        private void PopulateAuditItems(bool hardDelete)
        {

            // The audit context user is used first, with the current claims principal as the
            // fallback.
            AuditLogUser auditLogUser = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // The list is cleared so earlier calls do not leave entries in it.
            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            Guid? auditActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var type = AuditLog.GetLoggingType(LoggingType);
            // The id falls back to the snapshot when there is no row, so removal entries still
            // carry the object id.
            var id = Row != null ? Row.id : originalRow.id;

            // There is no baseline, so this is a creation and every field is logged from empty.
            if (originalRow is null)
            {

                AddAuditItemIfRequired(auditLogUser, id, type, "id", AuditLogControlIds.OrderSeries.Id, (Guid?) null, (Guid?) Row.id, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "orderFk", AuditLogControlIds.OrderSeries.OrderFk, (Guid?) null, (Guid?) Row.orderFk, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "seriesFk", AuditLogControlIds.OrderSeries.SeriesFk, (Guid?) null, (Guid?) Row.seriesFk, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "modSyncState", AuditLogControlIds.OrderSeries.ModSyncState, null, Row.modSyncState, true, auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "isDeleted", AuditLogControlIds.OrderSeries.IsDeleted, null, Row.isDeleted, true, auditActionId);
            }
            else if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(auditLogUser, id, type, "id", AuditLogControlIds.OrderSeries.Id, (Guid?) originalRow.id, (Guid?) null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "orderFk", AuditLogControlIds.OrderSeries.OrderFk, (Guid?) originalRow.orderFk, (Guid?) null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "seriesFk", AuditLogControlIds.OrderSeries.SeriesFk, (Guid?) originalRow.seriesFk, (Guid?) null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "modSyncState", AuditLogControlIds.OrderSeries.ModSyncState, originalRow.modSyncState, null, true,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "isDeleted", AuditLogControlIds.OrderSeries.IsDeleted, originalRow.isDeleted, null, true,auditActionId);
            }
            else
            {
                AddAuditItemIfRequired(auditLogUser, id, type, "id", AuditLogControlIds.OrderSeries.Id, (Guid?) originalRow.id, (Guid?) Row.id, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "orderFk", AuditLogControlIds.OrderSeries.OrderFk, (Guid?) originalRow.orderFk, (Guid?) Row.orderFk, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "seriesFk", AuditLogControlIds.OrderSeries.SeriesFk, (Guid?) originalRow.seriesFk, (Guid?) Row.seriesFk, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "modSyncState", AuditLogControlIds.OrderSeries.ModSyncState, originalRow.modSyncState, Row.modSyncState, false,auditActionId);
                AddAuditItemIfRequired(auditLogUser, id, type, "isDeleted", AuditLogControlIds.OrderSeries.IsDeleted, originalRow.isDeleted, Row.isDeleted, false,auditActionId);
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
            // Invariant-culture text is used, so bools always compare as True or False. Null and
            // an empty string compare equal and produce no entry.
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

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
            // Guids are compared in their default text form, and an absent Guid counts as an empty
            // string.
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
