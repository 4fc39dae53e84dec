/*
 * Wraps one audit-log-control row, which names an object type and property together with display
 * names, as a domain object with audit-logged create, load, save and delete. A snapshot of the
 * loaded or saved row is compared with the live row in PopulateAuditItems, which fills a shared
 * list through two typed AddAuditItemIfRequired overloads before Save or Delete calls the
 * database. A separate static method writes the row straight through a caller's connection and
 * transaction when it is missing. That path bypasses Save and so writes no audit entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Claims;

using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Instances come from CreateNew or Load; the constructor is not used directly elsewhere in
    /// this class apart from those two.
    /// </summary>
    public class AuditLogControl : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Filled and cleared by PopulateAuditItems on each logged Save or Delete, and passed to
        /// AuditLog.LogChanges only when it holds at least one item.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        /// <summary>
        /// originalRow is the comparison baseline: null for a new object, otherwise a clone of the
        /// row as last loaded or saved.
        /// </summary>
        private AuditLogControl_rowdata row, originalRow;

        public static AuditLogControl CreateNew(string objectType, string objectProperty)
        {
            var auditLogControl = new AuditLogControl();

            var a = new AuditLogControl_rowdata();
            // The id is taken from AuditLogControlId.Get for the type and property pair instead of
            // being generated freshly.
            a.id = AuditLogControlId.Get(objectType, objectProperty);
            a.objectType = objectType;
            a.objectProperty = objectProperty;
            // Display names start as copies of the type and property names.
            a.displayType = objectType;
            a.displayProperty = objectProperty;

            // IsNew must be set before Row, because the Row setter takes a snapshot only when
            // IsNew is false; reversing these lines would give a new object a snapshot and it
            // would be logged as an update.
            auditLogControl.IsNew = true;
            auditLogControl.Row = a;

            return auditLogControl;
        }

        /// <summary>
        /// This method is just a safety net and should not be used to migrate data.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="objectType"></param>
        /// <param name="objectProperty"></param>
        public static void EnsureAuditLogControlRecordExists(IDbConnection connection, IDbTransaction transaction, string objectType, string objectProperty)
        {
            // A null transaction is not rejected; it is simply assigned to both commands.
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));
            if (objectProperty == null) throw new ArgumentNullException(nameof(objectProperty));

            // The existence check finds an earlier row only if Get returns the same id for the
            // same pair that was used when that row was inserted.
            var id = AuditLogControlId.Get(objectType, objectProperty);

            // Check for existence
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "select count(*) from AuditLogControl where id = @Id";

                IDbCommandExtensions.AddParameterWithValue(command, "@Id", DbType.Guid, id);

                // The count is cast straight to int, so the provider must return count(*) as a
                // 32-bit integer or the cast throws.
                int recordCount = (int)command.ExecuteScalar();

                if (recordCount == 0)
                {
                    // CreateNew is used here only to build the column values, so the id and
                    // display defaults match what a normal insert would store.
                    var rowData = AuditLogControl.CreateNew(objectType, objectProperty).Row;

                    using (var command2 = connection.CreateCommand())
                    {
                        command2.Transaction = transaction;
                        // modSyncState is not in the column list, so it gets whatever the table
                        // supplies for a missing column.
                        command2.CommandText = "insert [AuditLogControl] (id, [objectType], [objectProperty], [displayType], [displayProperty]) values(@id, @objectType, @objectProperty, @displayType, @displayProperty)";

                        IDbCommandExtensions.AddParameterWithValue(command2, "@id", DbType.Guid, rowData.id);
                        IDbCommandExtensions.AddParameterWithValue(command2, "@objectType", DbType.String, rowData.objectType);
                        IDbCommandExtensions.AddParameterWithValue(command2, "@objectProperty", DbType.String, rowData.objectProperty);
                        IDbCommandExtensions.AddParameterWithValue(command2, "@displayType", DbType.String, rowData.displayType);
                        IDbCommandExtensions.AddParameterWithValue(command2, "@displayProperty", DbType.String, rowData.displayProperty);

                        // Running directly on the given connection skips Save, so no audit entries
                        // are written and no domain object's IsNew changes.
                        command2.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Throws a NullReferenceException when no row has been assigned, because it reads through
        /// Row.
        /// </summary>
        public Guid Id => Row.id;
        public LoggingType LoggingType => LoggingType.AuditLogControl;

        public AuditLogControl_rowdata Row
        {
            get => row;
            internal set
            {
                row = value;
                // The snapshot is a clone, not the same reference, because callers change the live
                // row's fields in place and a shared reference would hide every edit.
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }
        /// <summary>
        /// The version is the row's server change date converted to Unix ticks.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();
        public bool IsNew { get; protected set; }
        /// <summary>
        /// A new object is always dirty; otherwise dirtiness depends on the row type's Equals
        /// against the snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static AuditLogControl Load(Guid id)
        {
            // Casting to the generic interface selects its select by id; if no row is found,
            // Load(row) returns null.
            return Load(((IDataAccessBase<AuditLogControl_rowdata>)Database.Instance.AuditLogControl).select(id));
        }

        public static AuditLogControl Load(AuditLogControl_rowdata row)
        {
            if (row == null) return null;
            // Assigning through the Row setter with IsNew still false takes the snapshot that
            // later update logging compares against.
            return new AuditLogControl
            {
                Row = row
            };
        }
        
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Logging runs before the write, so the entries are recorded even when the insert
                // or update that follows fails.
                PopulateAuditItems(false);
                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.AuditLogControl.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // Only a successful insert reaches this line; after it, later saves go to update.
                IsNew = false;
            }
            else
                Database.Instance.AuditLogControl.update(Row);

            // After the write the snapshot matches the row, so IsDirty becomes false until the
            // next edit.
            originalRow = row.Clone(false);
        }

        public void Delete()
        {
            Delete(true);
        }

        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(true);
                // Entries are logged before the delete call, so they remain even if the delete
                // itself throws.
                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            ((IDataAccessBase<AuditLogControl_rowdata>)Database.Instance.AuditLogControl).delete(Row.id, true);
        }
        
        private void PopulateAuditItems(bool hardDelete)
        {
            // The user falls back to the current claims principal when no audit context user is
            // set.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // When both copies are null there is nothing to compare, so the method returns with an
            // empty list.
            if (Row == null && originalRow == null) return;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectTypeString = AuditLog.GetLoggingType(this.LoggingType);
            // Taking the id from the snapshot when the live row is null keeps every entry tied to
            // the removed record.
            var objectId = Row != null ? Row.id : originalRow.id;
            // A null snapshot means a new object, so all six fields are logged with logAll true
            // and an empty old value, whether or not their values look unchanged.
            if (originalRow == null)
            {
                // Log all
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "id", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.Id, default(Guid?), Row.id, true, auditLogActionId);
                // default(object) binds this call to the object overload; the id lines pass
                // default(Guid?) so that they bind to the Guid? overload instead.
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectType", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ObjectType, default(object), Row.objectType, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectProperty", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ObjectProperty, default(object), Row.objectProperty, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "displayType", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.DisplayType, default(object), Row.displayType, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "displayProperty", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.DisplayProperty, default(object), Row.displayProperty, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ModSyncState, default(object), Row.modSyncState, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Hard delete
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "id", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.Id, originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectType", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ObjectType, originalRow.objectType, default(object), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectProperty", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ObjectProperty, originalRow.objectProperty, default(object), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "displayType", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.DisplayType, originalRow.displayType, default(object), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "displayProperty", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.DisplayProperty, originalRow.displayProperty, default(object), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ModSyncState, originalRow.modSyncState, default(object), true, auditLogActionId);
            }
            else
            {
                // Update existing
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "id", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.Id, originalRow.id, Row.id, false, auditLogActionId);
                // In the update branch logAll is false; for example, changing displayType from
                // "Order" to "Orders" adds one entry, while untouched fields add none.
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectType", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ObjectType, originalRow.objectType, Row.objectType, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectProperty", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ObjectProperty, originalRow.objectProperty, Row.objectProperty, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "displayType", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.DisplayType, originalRow.displayType, Row.displayType, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "displayProperty", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.DisplayProperty, originalRow.displayProperty, Row.displayProperty, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AuditLogControl.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Each value is turned into a string with the invariant culture and null becomes empty, so
        /// the stored text does not depend on the thread's culture.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            // When logAll is true an entry is written even when old and new strings are equal, as
            // in the create and delete branches.
            if (logAll || oldValueString != newValueString)
            {
                AuditLog.LogItems g = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(g);
            }
        }

        /// <summary>
        /// Guids are compared by their default string form, with null as empty, so null to a value
        /// or a value to null both count as changes.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueStringGuid = oldValue != null ? ((Guid)oldValue).ToString() : string.Empty;
            var newValueStringGuid = newValue != null ? ((Guid)newValue).ToString() : string.Empty;

            if (logAll || oldValueStringGuid != newValueStringGuid)
            {
                // This overload also passes the new Guid value to LogItems; the object overload
                // passes null in that position.
                AuditLog.LogItems lg = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStringGuid, newValueStringGuid, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(lg);
            }
        }
    }
}
