/*
 * Wraps one search-definition attribute row as a domain object that tracks its own changes and
 * writes an audit trail. The live row and a cloned snapshot are kept side by side. Loading or
 * saving refreshes the snapshot, and IsDirty and PopulateAuditItems compare against it. Save and
 * Delete first build field-by-field audit entries and pass them to AuditLog, then hand the row to
 * Database.Instance. Objects come from CreateNew for unsaved rows, or from the Load overloads and
 * the list queries, which route every fetched row through Load(row).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using System.Security.Claims;
using System.Globalization;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public partial class SearchDefinitionAttributeType : Framework.IDomainObject, Framework.ISoftDeletableDomainObject, Framework.IVersioned
	{


		/// <summary>
		/// The row stores the search type as an int, so it is cast both ways; an int that matches
		/// no enum member comes back as an unnamed enum value rather than failing.
		/// </summary>
		public SearchDefinitionType SearchType
		{
			get
			{
				return (SearchDefinitionType)this.Row.searchType;
			}
			set
			{
				this.Row.searchType = (int)value;
			}
		}

		public Guid AttributeTypeId
		{
			get
			{
				return this.Row.attributeTypeFk;
			}
			set
			{
				this.Row.attributeTypeFk = value;
			}
		}

		public System.Int32 OrderIndex
		{
			get
			{
				return this.Row.orderIndex;
			}
			set
			{
				this.Row.orderIndex = value;
			}
		}

		public Boolean IsFilter
		{
			get
			{
				return this.Row.isFilter;
			}
			set
			{
				this.Row.isFilter = value;
			}
		}

		/// <summary>
		/// IsNew is assigned before Row in the initializer, so the Row setter sees a new object and
		/// leaves originalRow null. Because of that, the first Save audits every field as a
		/// creation. The row id is not set here.
		/// </summary>
		public static SearchDefinitionAttributeType CreateNew(Guid attributeTypeId, SearchDefinitionType searchType, int orderIndex, bool isFilter)
		{
			var dO = new SearchDefinitionAttributeType {
				IsNew = true,
				Row = new SearchDefinitionAttributeType_rowdata {
					attributeTypeFk = attributeTypeId,
					searchType = (int)searchType,
					orderIndex = orderIndex,
					isFilter = isFilter
				}
			};
			return dO;
		}



		/// <summary>
		/// Each fetched row goes through Load(row), so every result gets its own snapshot. ToList
		/// materialises the results at once rather than returning a lazy query.
		/// </summary>
		public static IReadOnlyList<SearchDefinitionAttributeType> GetBySearchType(SearchDefinitionType searchDefinitionType)
		{
			return Database.Instance.SearchDefinitionAttributeType.GetBySearchType(searchDefinitionType).Select(Load).ToList();
		}

		public static IReadOnlyList<SearchDefinitionAttributeType> GetRelatedToAttributeSet(Guid attributeSetKey)
		{
			return Database.Instance.SearchDefinitionAttributeType.GetRelatedToAttributeSet(attributeSetKey).Select(Load).ToList();
		}
		public Guid Id { get { return this.Row.id; } }
		public LoggingType LoggingType { get { return Silhouette.DataAccess.Domain.LoggingType.SearchDefinitionAttributeType; } }



		/// <summary>
		/// Setting Row replaces the change-tracking baseline. A persisted object gets a
		/// Clone(false) snapshot. A new object or a null row gets no snapshot, which
		/// PopulateAuditItems reads as a creation.
		/// </summary>
		public SearchDefinitionAttributeType_rowdata Row
		{
			get { return this.row; }
			internal set
			{
				this.row = value;
				if (value != null && !IsNew)
				{
					this.originalRow = value.Clone(false);
				}
				else
				{
					this.originalRow = null;
				}
			}
		}

		public Int64 Version
		{
			// Derived from the row's server change date converted to Unix ticks, so it changes
			// whenever that date does.
			get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
		}



		/// <summary>
		/// Reused buffer that PopulateAuditItems clears and refills on each Save or Delete.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		private SearchDefinitionAttributeType_rowdata row;
		private SearchDefinitionAttributeType_rowdata originalRow;


		public bool IsNew { get; protected set; }

		/// <summary>
		/// A new object always counts as dirty. Otherwise the live row is compared with the
		/// snapshot taken at load or at the last save.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				if (this.IsNew)
					return true;
				return !this.row.Equals(this.originalRow);
			}
		}



		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}



		public static SearchDefinitionAttributeType Load(Guid id)
		{
			return Load(Database.Instance.SearchDefinitionAttributeType.select(id));
		}

		/// <summary>
		/// A null row yields null, so Load(Guid) returns null when the select finds nothing.
		/// Assigning Row while IsNew is still false takes the snapshot.
		/// </summary>
		public static SearchDefinitionAttributeType Load(SearchDefinitionAttributeType_rowdata row)
		{
			if (row == null)
				return null;

			var result = new SearchDefinitionAttributeType();
			result.Row = row;
			return result;
		}

		/// <summary>
		/// Audit entries are built before the database call because the snapshot they diff against
		/// is replaced at the end of this method. When nothing differs and logChanges is set, no
		/// log call is made.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				PopulateAuditItems(false);
				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}

			if (this.IsNew)
			{
				try {
					Database.Instance.SearchDefinitionAttributeType.insert(this.Row);

				}
				catch (Exception) {
					throw;
				}

				// IsNew is cleared only after insert returns. If insert throws, the object stays
				// new and a retried Save inserts again.
				this.IsNew = false;
			}
			else
				Database.Instance.SearchDefinitionAttributeType.update(this.Row);

			// Refreshing the snapshot makes the next Save log only the fields changed after this
			// one.
			this.originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// A soft delete that is logged marks the in-memory row as deleted. The database delete
		/// runs whether or not logging happened.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				// Flagging the row before the diff makes the audit show isDeleted going from False
				// to True.
				if (!hardDelete)
					this.row.isDeleted = true;

				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}
			Database.Instance.SearchDefinitionAttributeType.delete(this.Row.id, hardDelete);
		}

		/// <summary>
		/// There are three cases. With no snapshot, every field is logged as created. On a hard
		/// delete or a null Row, every original value is logged as removed. Otherwise only the
		/// fields whose string form differs are logged.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// The audit context user is preferred; when there is no context or no user in it, the
			// current claims principal supplies the user.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();
			if (this.Row == null && originalRow == null)
				return;
			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var type = AuditLog.GetLoggingType(LoggingType);
			var id = Row != null ? Row.id : originalRow.id;
			// This check comes first, so an object that was never saved is logged as a creation
			// even on a hard delete.
			if (originalRow == null)
			{
				AddAuditItemIfRequired(identity, id, type, "id", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.Id, null, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "searchType", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.SearchType, null, Row.searchType, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "attributeTypeFk", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.AttributeTypeFk, null, Row.attributeTypeFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "orderIndex", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.OrderIndex, null, Row.orderIndex, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "isFilter", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.IsFilter, null, Row.isFilter, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
			}
			else if (Row == null || hardDelete)
			{
				// Each original value is paired with an empty new value, and logAll forces every
				// field in.
				AddAuditItemIfRequired(identity, id, type, "id", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.Id, originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "searchType", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.SearchType, originalRow.searchType, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "attributeTypeFk", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.AttributeTypeFk, originalRow.attributeTypeFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "orderIndex", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.OrderIndex, originalRow.orderIndex, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "isFilter", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.IsFilter, originalRow.isFilter, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
			}
			else
			{
				// logAll is false here, so each field is logged only when its old and new strings
				// differ.
				AddAuditItemIfRequired(identity, id, type, "id", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "searchType", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.SearchType, originalRow.searchType, Row.searchType, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "attributeTypeFk", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.AttributeTypeFk, originalRow.attributeTypeFk, Row.attributeTypeFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "orderIndex", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.OrderIndex, originalRow.orderIndex, Row.orderIndex, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "isFilter", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.IsFilter, originalRow.isFilter, Row.isFilter, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.SearchDefinitionAttributeType.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
			}
		}

		/// <summary>
		/// Values are compared as invariant-culture strings, and null becomes an empty string.
		/// Example: isFilter false to true gives "False" and "True", which are logged. orderIndex 3
		/// to 3 gives "3" and "3", which are skipped.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
			var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;
			if (logAll || oldValueString != newValueString)
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}

		/// <summary>
		/// Guid fields such as id and attributeTypeFk bind to this overload, because Guid? is a
		/// better conversion target than object. It also passes the new Guid to LogItems.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
			if (logAll || oldValueString != newValueString)
			{
				AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}
	}
}
