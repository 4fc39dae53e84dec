/*
 * Wraps a wound attribute user list row as a domain object that tracks its own edits and writes
 * audit entries for them. Create builds an unsaved entity, while Load and the finders wrap rows
 * fetched from Database.Instance and snapshot each one into originalRow. Save and Delete first
 * build audit items by comparing row with originalRow, hand them to AuditLog, and only then call
 * the store. Save afterwards refreshes the snapshot, so the next save is treated as an update. The
 * auditItems list is shared state that is cleared and refilled on every audit pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public class WoundAttributeUserList : IUserListAttribute, IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		private WoundAttributeUserList_rowdata row;
		/// <summary>
		/// Snapshot of row as last loaded or saved; when it is null, PopulateAuditItems treats the
		/// entity as an add and logs every field.
		/// </summary>
		private WoundAttributeUserList_rowdata originalRow;

		public WoundAttributeUserList()
		{
		}

		#region Properties

		public string Name
		{
			get { return Row.name; }
			set { Row.name = value; }
		}

		public Guid? StaffUserId
		{
			get { return Row.staffUserFk; }
			set { Row.staffUserFk = value; }
		}

		/// <summary>
		/// Constant; every list of this class reports wound notes as its source, whatever the row
		/// holds.
		/// </summary>
		public AssessmentType.Type NoteSource
		{
			get { return AssessmentType.Type.Wound; }
		}

		#endregion

		#region Creation

		/// <summary>
		/// Sets the row field directly rather than through Row, so no snapshot is taken and the
		/// first Save inserts and logs every field as added.
		/// </summary>
		public static WoundAttributeUserList Create(
			Guid woundAttributeId,
			string name,
			Guid? staffUserId
			)
		{
			var rowData = new WoundAttributeUserList_rowdata
				{
					staffUserFk = staffUserId,
					name = name,
					woundAttributeFk = woundAttributeId
				};

			WoundAttributeUserList entity = new WoundAttributeUserList
			{
				IsNew = true,
				row = rowData
			};

			return entity;
		}

		#endregion

		#region Finders

		/// <summary>
		/// Each fetched row is wrapped through Load(row), and ToList materializes the result so the
		/// query runs once.
		/// </summary>
		public static IReadOnlyList<WoundAttributeUserList> GetByWoundAttributeId(Guid woundAttributeId)
		{
			return Database.Instance.WoundAttributeUserList.GetByWoundAttributeId(woundAttributeId).Select(Load).ToList();
		}

		public static IReadOnlyList<WoundAttributeUserList> GetByAssessmentId(Guid assessmentId)
		{
			return Database.Instance.WoundAttributeUserList.GetByAssessmentId(assessmentId).Select(Load).ToList();
		}

		#endregion

		#region Wrapper properties

		public Guid Id
		{
			get { return this.Row.id; }
		}

		public LoggingType LoggingType
		{
			get { return LoggingType.WoundAttributeUserList; }
		}

		#endregion

		#region Implementation

		public WoundAttributeUserList_rowdata Row
		{
			get { return this.row; }
			// The snapshot is taken only when IsNew is false; Load assigns Row in an object
			// initializer after construction, so loaded entities always get a clone to diff
			// against.
			internal set
			{
				row = value;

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

		public long Version
		{
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// True for new entities; otherwise compares the live row with the snapshot through the
			// row type's Equals.
			get { return this.IsNew || !row.Equals(this.originalRow); }
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		/// <summary>
		/// Yields null when select finds no row, through the null check in Load(row).
		/// </summary>
		public static WoundAttributeUserList Load(Guid id)
		{
			return Load(((IDataAccessBase<WoundAttributeUserList_rowdata>)Database.Instance.WoundAttributeUserList).select(id));
		}

		public static WoundAttributeUserList Load(WoundAttributeUserList_rowdata row)
		{
			if (row == null) return null;
			WoundAttributeUserList instance = new WoundAttributeUserList
				{
					Row = row
				};
			return instance;
		}

		/// <summary>
		/// Audit items are built and written before the insert or update runs. Refreshing the
		/// snapshot at the end means that a second Save with no edits in between logs nothing,
		/// because the update branch records only changed fields.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				this.PopulateAuditItems(false);

				if (this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
			}

			if (this.IsNew)
			{
				try
				{
					Database.Instance.WoundAttributeUserList.insert(this.Row);
				}
				catch (Exception ex)
				{
					throw;
				}
				// Cleared only after the insert returns, so a failed insert leaves the entity new
				// and a retry inserts again.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.WoundAttributeUserList.update(this.Row);
			}
			originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			this.Delete(hardDelete, true);
		}

		/// <summary>
		/// With logging on, a soft delete takes the update branch of the audit, so only isDeleted
		/// (False to True) and any unsaved edits are logged. A hard delete instead logs every
		/// original value with an empty new value.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// Only this logging path sets the in-memory flag; the store's delete receives
					// hardDelete either way.
					this.row.isDeleted = true;
				}

				this.PopulateAuditItems(hardDelete);

				if (this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
			}

			((IDataAccessBase<WoundAttributeUserList_rowdata>)Database.Instance.WoundAttributeUserList).delete(this.Row.id, hardDelete);
		}

		#endregion

		#region AuditLog Support

		/// <summary>
		/// Reused across calls and cleared at the start of each audit pass, so it only ever holds
		/// the latest pass's items.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// Chooses a branch from the two rows: no snapshot means add, a null Row or hardDelete
		/// means delete, otherwise update. Add and delete pass logAll true and log every field;
		/// update logs only fields whose text differs.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// Get the AuditLog User for the Current User and Save it on the Audit Item
			AuditLogUser identity = Silhouette.DataAccess.Audit.AuditContext.Current?.User 
															?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

			auditItems.Clear();

			// Nothing to describe, so the list stays empty and the callers skip LogChanges.
			if ((this.Row == null && this.originalRow == null))
			{
				return;
			}

			var actionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(this.LoggingType);
			// Falls back to the snapshot's id when the live row is gone.
			var objectId = Row != null ? Row.id : originalRow.id;

			if (originalRow == null)
			{
				// add
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.WoundAttributeUserList.Id, default(Guid?), Row.id, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "woundAttributeFk", AuditLogControlIds.WoundAttributeUserList.WoundAttributeFk, default(Guid?), Row.woundAttributeFk, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.WoundAttributeUserList.StaffUserFk, default(Guid?), Row.staffUserFk, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.WoundAttributeUserList.Name, null, Row.name, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.WoundAttributeUserList.IsDeleted, null, Row.isDeleted, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.WoundAttributeUserList.ModSyncState, null, Row.modSyncState, true, actionId);
			}
			else if (Row == null || hardDelete)
			{
				// delete                                       
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "id", AuditLogControlIds.WoundAttributeUserList.Id, originalRow.id, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "woundAttributeFk", AuditLogControlIds.WoundAttributeUserList.WoundAttributeFk, originalRow.woundAttributeFk, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "staffUserFk", AuditLogControlIds.WoundAttributeUserList.StaffUserFk, originalRow.staffUserFk, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "name", AuditLogControlIds.WoundAttributeUserList.Name, originalRow.name, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isDeleted", AuditLogControlIds.WoundAttributeUserList.IsDeleted, originalRow.isDeleted, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "modSyncState", AuditLogControlIds.WoundAttributeUserList.ModSyncState, originalRow.modSyncState, null, true, actionId);
			}
			else
			{
				// update
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.WoundAttributeUserList.Id, originalRow.id, Row.id, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "woundAttributeFk", AuditLogControlIds.WoundAttributeUserList.WoundAttributeFk, originalRow.woundAttributeFk, Row.woundAttributeFk, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.WoundAttributeUserList.StaffUserFk, originalRow.staffUserFk, Row.staffUserFk, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.WoundAttributeUserList.Name, originalRow.name, Row.name, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.WoundAttributeUserList.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.WoundAttributeUserList.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, actionId);
			}
		}

		/// <summary>
		/// Values become invariant-culture text, with null mapped to the empty string. For example,
		/// a bool change logs "False" to "True", while a name that goes from null to "" logs
		/// nothing on update.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string sOldValue = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
			string sNewValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

			if (logAll || sOldValue != sNewValue)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, sOldValue, sNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				this.auditItems.Add(item);
			}
		}

		/// <summary>
		/// Chosen for Guid and Guid? arguments. It uses Guid's default text form and also passes
		/// the new Guid to the log item, where the object overload passes null.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string sOldValue = oldValue.HasValue ? oldValue.Value.ToString() : String.Empty;
			string sNewValue = newValue.HasValue ? newValue.Value.ToString() : String.Empty;

			if (logAll || sOldValue != sNewValue)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, sOldValue, sNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				this.auditItems.Add(item);
			}
		}

		#endregion
	}
}
