/*
 * Wraps one attribute lookup row as a domain object, with static loaders that turn data-layer rows
 * into instances and instance methods that save, soft- or hard-delete and write audit entries. The
 * Row setter keeps a cloned snapshot of each existing row, and that snapshot is the baseline for
 * IsDirty and for the field-by-field audit diff. A new object has no snapshot, so its first save
 * logs every field with an empty old value. Save and Delete fill the shared auditItems list
 * through PopulateAuditItems before writing to the database, and Save then takes a fresh snapshot
 * so the next save only logs later edits.
 */
using NodaTime;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using IDataAccessBase = Silhouette.DataAccess.Framework.IDataAccessBase<Silhouette.DataAccess.Domain.RowClasses.AttributeLookup_rowdata>;

namespace Silhouette.DataAccess.Domain
{
    public class AttributeLookup : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The current row that Save and Delete write, compared against originalRow to find
        /// changes.
        /// </summary>
        private AttributeLookup_rowdata row;

        /// <summary>
        /// Used to track changes to the row object so that change logs can be generated respecting the changes made. This is set by the class when the Row setter property is called.
        /// </summary>
        private AttributeLookup_rowdata originalRow;

		/// <summary>
		/// Text and Value return an empty string when there is no row; the other row-backed
		/// accessors read Row directly and so need a row to be set.
		/// </summary>
		public string Text { get { return Row == null ? string.Empty : Row.text; } set { Row.text = value; } }
		public string Value { get { return Row == null ? string.Empty : Row.value; } set { Row.value = value; } }
        /// <summary>
        /// UnitId and IsActiveWoundState are not stored in the row, so Save does not write them and
        /// the audit diff does not include them.
        /// </summary>
        public Guid UnitId { get; set; }
        public string Code { get { return Row.code; } set { Row.code = value; } }
        public int OrderIndex { get { return Row.orderIndex; } set { Row.orderIndex = value; } }
        public Guid AttributeTypeFk { get { return Row.attributeTypeFk; } set { Row.attributeTypeFk = value; } }
        public Guid AttributeLookupKey { get { return Row.attributeLookupKey; } set { Row.attributeLookupKey = value; } }
        public bool IsActiveWoundState { get; set; }

        /// <summary>
        /// Reused across calls; PopulateAuditItems clears it first so that entries from an earlier
        /// save or delete are not sent again.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private AttributeLookup()
        {
        }

        public static IReadOnlyList<AttributeLookup> GetAttributeLookups(Guid attributeTypeId)
        {
            return GetAttributeLookups(attributeTypeId, false);
        }

        public static IReadOnlyList<AttributeLookup> GetAttributeLookups(Guid attributeTypeId, bool includeDeleted)
        {
            // Select(Load) binds to the row overload, wrapping each row in a domain object with
            // its own change snapshot.
            return Database.Instance.AttributeLookup.GetAttributeLookups(attributeTypeId, includeDeleted).Select(Load).ToArray();
        }

        public static AttributeLookup CreateNew(Guid attributeTypeId, bool skipOrderIndex = false)
        {
            var attributeLookup = new AttributeLookup();

            var row = new AttributeLookup_rowdata
            {
                attributeTypeFk = attributeTypeId,
                text = "New Lookup",
                attributeLookupKey = Guid.NewGuid()
            };

            // IsNew must be set before Row is assigned: the setter then skips the snapshot, which
            // makes the first save audit every field as a creation rather than as an update.
            attributeLookup.IsNew = true;

            // Callers that set the order themselves can skip this query.
            if (!skipOrderIndex)
            {
                row.orderIndex = ReturnNextOrderIndex(attributeTypeId);
            }

            attributeLookup.Row = row;

            return attributeLookup;
        }

        /// <summary>
        /// Returns one past the highest order index among the type's lookups that are not deleted,
        /// or 0 when there are none; for indices 0, 3 and 1 the loop yields 1, 4, 4 and returns 4.
        /// </summary>
        private static int ReturnNextOrderIndex(Guid attributeTypeFk)
        {
            var highestOrderIndex = 0;

            // Only rows already stored are read, so a lookup created but not yet saved is not
            // counted.
            var attributeLookups = GetAttributeLookups(attributeTypeFk);

            foreach (var attributeLookup in attributeLookups)
            {
                highestOrderIndex = Math.Max(highestOrderIndex, attributeLookup.OrderIndex + 1);
            }

            return highestOrderIndex;
        }

        /// <summary>
        /// Looks in the active rows first and falls back to deleted rows only when returnDeleted is
        /// true; it returns null when neither lookup finds the id.
        /// </summary>
        public static AttributeLookup Load(Guid attributeLookupId, bool returnDeleted)
        {
            var attributeLookupRow = ((IDataAccessBase)Database.Instance.AttributeLookup).select(attributeLookupId);

            if (attributeLookupRow == null)
            {
                if (returnDeleted)
                {
                    attributeLookupRow = Database.Instance.AttributeLookup.selectDeleted(attributeLookupId);

                    if (attributeLookupRow == null)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            var attributeLookup = new AttributeLookup();
            // Assigning through Row takes the snapshot used for change tracking.
            attributeLookup.Row = attributeLookupRow;

            return attributeLookup;
        }

        public static List<AttributeLookup_rowdata> SelectAll()
        {
            return ((IDataAccessBase)Database.Instance.AttributeLookup).select(false);
        }

        public static void Delete(Guid attributeLookupId)
        {
            if (!string.IsNullOrEmpty(attributeLookupId.ToString()))
            {
                // Only a lookup that is not already deleted is loaded, so an unknown or already
                // deleted id does nothing.
                var attributeLookup = Load(attributeLookupId, false);

                if (attributeLookup != null)
                {
                    // Soft delete through a direct row update, without writing audit entries.
                    attributeLookup.Row.isDeleted = true;
                    Database.Instance.AttributeLookup.update(attributeLookup.Row);
                }
            }
        }

        public static List<AttributeLookup_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeId, bool includeDeleted = false)
        {
            return Database.Instance.AttributeLookup.SelectByAssessmentTypeVersion(assessmentTypeId, includeDeleted);
        }

       
        public static List<AttributeLookup> SelectByAttributeSet(Guid attributeSetId, bool includeDeleted = false)
        {
            // Unlike the other list queries, the data layer returns domain objects here, so no
            // Load step is applied.
            return Database.Instance.AttributeLookup.SelectByAttributeSet(attributeSetId, includeDeleted);
        }

        public static IReadOnlyList<AttributeLookup> GetBySearchDefinitionType(SearchDefinitionType searchDefinitionType)
        {
            var attributeLookup_rowdatas = Database.Instance.AttributeLookup.GetBySearchDefinitionType(searchDefinitionType);
           
            return attributeLookup_rowdatas.Select(Load).ToList();
        }

        public Guid Id { get { return Row.id; } }
        public LoggingType LoggingType { get { return LoggingType.AttributeLookup; } }
        public AttributeLookup_rowdata Row
        {
            get { return row; }

            //Set to internal so that other classes inside Silhouette.DataAccess can alter the row
            internal set
            {
                row = value;

                // When setting the row we need to create a store of the original row so that we can base change logs off the difference
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false); // Do not clone the timestamps as the values will be autogenerated on save
                }
                else
                {
                    originalRow = null;
                }

            }
        }
        /// <summary>
        /// Derived from the row's server change date, so it changes when the server change date on
        /// the row changes.
        /// </summary>
        public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }
        public bool IsNew { get; protected set; }
        public bool IsDirty
        {
            // A new object is always dirty; otherwise the current row is compared with the
            // snapshot taken at load or at the last save.
            get { return IsNew || !row.Equals(obj: originalRow); }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

		public static AttributeLookup Load(Guid id)
		{
			return Load(((IDataAccessBase)Database.Instance.AttributeLookup).select(id));
		}

		public static AttributeLookup Load(AttributeLookup_rowdata row)
		{
			if (row == null)
				return null;

			AttributeLookup self = new AttributeLookup();
			self.Row = row;

			return self;
		}

        public void Save(bool logChanges)
        {
            // Audit entries are built before the database write so that the diff runs against the
            // snapshot from before this save.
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
					Database.Instance.AttributeLookup.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}

				// Later saves of this instance run the update branch.
				IsNew = false; // It's no longer new
			}
			else
			{
				Database.Instance.AttributeLookup.update(Row);
			}

			// The snapshot is reset, so a second save with no edits produces no update audit
			// entries.
			originalRow = row.Clone(false); // Do not clone the timestamps as the values will be autogenerated on save
		}

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// With logChanges false the row's isDeleted flag is not changed here; the data-layer
		/// delete is called in both cases.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				// If this is actually a soft delete we need to populate the row so that the property isDeleted is marked as changed. This will ensure audit logs are generatedd
				if (!hardDelete)
				{
					row.isDeleted = true;
				}

				// For a hard delete every field is logged with its old value and an empty new
				// value; for a soft delete only the fields that changed, normally isDeleted, are
				// logged.
				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			((IDataAccessBase)Database.Instance.AttributeLookup).delete(Row.id, hardDelete);
		}

        private void PopulateAuditItems(bool hardDelete)
        {
			// The user in the ambient audit context takes precedence; the current claims principal
			// is used when there is none.
			var user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear(); // Ensure that the audit items are cleared in case the object was previously loaded and changes were made

            if (Row == null && originalRow == null)
            {
                // Not possible to audit a non-existentant object
                return;
            }

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var loggingType = AuditLog.GetLoggingType(LoggingType);
            // The id is taken from the current row, or from the snapshot when there is no row.
            var objectId = Row != null ? Row.id : originalRow.id;

            // originalRow == null and Row != null = Newly created object
            if (originalRow == null)
            {
                this.AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.AttributeLookup.Id, null, Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "attributeTypeFk", AuditLogControlIds.AttributeLookup.AttributeTypeFk, null, Row.attributeTypeFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "text", AuditLogControlIds.AttributeLookup.Text, null, Row.text, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "orderIndex", AuditLogControlIds.AttributeLookup.OrderIndex, null, Row.orderIndex, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.AttributeLookup.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.AttributeLookup.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "value", AuditLogControlIds.AttributeLookup.Value, null, Row.value, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "code", AuditLogControlIds.AttributeLookup.Code, null, Row.code, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "attributeLookupKey", AuditLogControlIds.AttributeLookup.AttributeLookupKey, null, Row.attributeLookupKey, true, auditLogActionId);

                return;

            }

            // Row == null and originalRow != null = Deleted object    
            if (Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.AttributeLookup.Id, originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "attributeTypeFk", AuditLogControlIds.AttributeLookup.AttributeTypeFk, originalRow.attributeTypeFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "text", AuditLogControlIds.AttributeLookup.Text, originalRow.text, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "orderIndex", AuditLogControlIds.AttributeLookup.OrderIndex, originalRow.orderIndex, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.AttributeLookup.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.AttributeLookup.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "value", AuditLogControlIds.AttributeLookup.Value, originalRow.value, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "code", AuditLogControlIds.AttributeLookup.Code, originalRow.code, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "attributeLookupKey", AuditLogControlIds.AttributeLookup.AttributeLookupKey, originalRow.attributeLookupKey, null, true, auditLogActionId);

                return;

            }

            // Updating object details - Row != null && originalRow != null
            this.AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.AttributeLookup.Id, originalRow.id, Row.id, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "attributeTypeFk", AuditLogControlIds.AttributeLookup.AttributeTypeFk, originalRow.attributeTypeFk, Row.attributeTypeFk, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "text", AuditLogControlIds.AttributeLookup.Text, originalRow.text, Row.text, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "orderIndex", AuditLogControlIds.AttributeLookup.OrderIndex, originalRow.orderIndex, Row.orderIndex, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.AttributeLookup.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.AttributeLookup.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "value", AuditLogControlIds.AttributeLookup.Value, originalRow.value, Row.value, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "code", AuditLogControlIds.AttributeLookup.Code, originalRow.code, Row.code, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "attributeLookupKey", AuditLogControlIds.AttributeLookup.AttributeLookupKey, originalRow.attributeLookupKey, Row.attributeLookupKey, false, auditLogActionId);
        }

        /// <summary>
        /// Used for the non-Guid fields such as text, orderIndex and isDeleted. Values are turned
        /// into invariant-culture strings, with null becoming empty. For example, orderIndex 2 to 2
        /// adds nothing on an update, and 2 to 5 adds an entry with "2" and "5".
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Go through each property and create a log item for any fields which have changed since the last save
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // logAll adds an entry even when both strings match, which the creation and removal
            // branches depend on.
            if (logAll || oldValueString != newValueString)
            {
                // Add new audit item
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(logItem);
            }
        }

        // Created so we can pass nullable guid values - normal function will try to parse the value as a string
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Go through each property and create a log item for any fields which have changed since the last save
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                // Add new audit item
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId: auditLogActionId);
                auditItems.Add(logItem);
            }
        }
    }
}
