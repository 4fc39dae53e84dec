/*
 * Wraps one AssessmentActionUnit table row, which links a unit to an assessment action, as a
 * domain object that can be created, loaded, saved and deleted with audit logging. Two copies of
 * the row are kept: the working row and a snapshot from the last load or save, and IsDirty and the
 * audit diff both compare the two. Static factory and select methods obtain rows through
 * Database.Instance and wrap each one with Load. Save and Delete build audit items before calling
 * the database, so the audit diff is computed from the state before the write.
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
	/// <summary>
	/// The constructor is private, so instances only come from CreateNew or Load, which decide
	/// whether a snapshot is taken.
	/// </summary>
	public class AssessmentActionUnit : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		#region Members

		// Current data
		private AssessmentActionUnit_rowdata row;
		// Data at last commit
		private AssessmentActionUnit_rowdata originalRow;

		// Audit Log fields
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		#endregion

		#region Constructors

		// Don't allow clients to directly create an instance of this object.
		// They must either load an existing one or create a new one.
		AssessmentActionUnit() { }

		#endregion

		#region Public Interface

		public Guid UnitFk
		{
			get { return row.unitFk; }
			set { row.unitFk = value; }
		}

		public bool IsDeleted
		{
			get { return row.isDeleted; }
			set { row.isDeleted = value; }
		}

		public Guid AssessmentActionFk
		{
			get { return row.assessmentActionFk; }
			set { row.assessmentActionFk = value; }
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// IsNew is assigned before Row in the initializer on purpose: the Row setter reads IsNew,
		/// so this order leaves originalRow null and the first Save inserts and audits as an
		/// insert. The id is not set here and comes from the row class.
		/// </summary>
		public static AssessmentActionUnit CreateNew(Guid unitId, Guid assessmentActionId)
		{
			AssessmentActionUnit instance = new AssessmentActionUnit()
			{
				IsNew = true,
				Row = new AssessmentActionUnit_rowdata
				{
					assessmentActionFk = assessmentActionId,
					unitFk = unitId
				}
			};


			return instance;
		}

		/// <summary>
		/// Each returned row goes through Load, so every item has IsNew false and its own snapshot;
		/// soft-deleted rows are skipped unless includeDeleted is true.
		/// </summary>
		public static IList<AssessmentActionUnit> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
		{
			return Database.Instance.AssessmentActionUnit.SelectByAssessmentAction(assessmentActionId, includeDeleted).Select(Load).ToList();
		}

		public static IList<AssessmentActionUnit> SelectByUnitId(Guid unitId, bool includeDeleted = false)
		{
			return Database.Instance.AssessmentActionUnit.SelectByUnit(unitId, includeDeleted).Select(Load).ToList();
		}

		#endregion

		#region IDomainObject

		/// <summary>
		/// Throws if Row is null, as do all the row-backed properties.
		/// </summary>
		public Guid Id { get { return Row.id; } }

		public LoggingType LoggingType { get { return LoggingType.AssessmentActionUnit; } }

		public AssessmentActionUnit_rowdata Row
		{
			get { return row; }
			// Setting Row resets change tracking: for a loaded object the new value becomes the
			// baseline, so IsDirty is false right after assignment.
			internal set
			{
				row = value;
				if (value != null && !this.IsNew)
				{
					this.originalRow = value.Clone(false);
				}
				else
				{
					this.originalRow = null;
				}
			}
		}

		/// <summary>
		/// Exposes the row's serverChangeDate as a long tick count, so each change to that stamp
		/// yields a different version number.
		/// </summary>
		public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

		public bool IsNew { get; protected set; }

		/// <summary>
		/// A new object is always dirty; otherwise the working row is compared to the snapshot with
		/// the row class's Equals.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				var result = IsNew;
				if (!result)
				{
					result = !row.Equals(originalRow);
				}
				return result;
			}
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Only Guid.Empty counts as undefined.
		/// </summary>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		#endregion

		#region Load Methods

		public static AssessmentActionUnit Load(Guid id)
		{
			return Load(Database.Instance.AssessmentActionUnit.select(id));
		}

		/// <summary>
		/// Returns null for a null row, so Load(Guid) yields null when select finds nothing.
		/// </summary>
		public static AssessmentActionUnit Load(AssessmentActionUnit_rowdata row)
		{
			if (row == null) { return null; }
			var obj = new AssessmentActionUnit();
			obj.Row = row;
			return obj;
		}

		#endregion

		#region Save Method

		/// <summary>
		/// Audit items are gathered from the pre-save snapshot, so this must run before originalRow
		/// is replaced at the end of the method.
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

			if (this.IsNew)
			{
				try
				{
					Database.Instance.AssessmentActionUnit.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				// IsNew is cleared only after insert returns; if insert throws, the object stays
				// new and a later Save tries the insert again.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.AssessmentActionUnit.update(Row);
			}

			// Taking a fresh snapshot makes IsDirty false and makes the next audit diff start from
			// what was just written.
			this.originalRow = row.Clone(false);
		}

		#endregion

		#region Delete Method

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// For a soft delete with logging, isDeleted is set on the working row first so the update
		/// branch of the audit records it changing, e.g. False to True. A hard delete takes the
		/// deleting branch and logs each column's old value.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete) row.isDeleted = true;
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}
			Database.Instance.AssessmentActionUnit.delete(Row.id, hardDelete);
		}

		#endregion

		#region Audit Log Methods

		/// <summary>
		/// Picks one of three shapes from the row pair: no snapshot means insert, so every column
		/// is logged with an empty old value; a null row or hard delete means delete, so every
		/// column is logged with an empty new value; otherwise update, where only columns whose
		/// text differs are logged. The list is cleared first, so items from an earlier call never
		/// repeat.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// The ambient audit context user wins; the claims principal is used only when no
			// context or user is set.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();

			//Early exit if the row is null
			if (this.Row == null && this.originalRow == null) return;

			var auditActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(this.LoggingType);
			var id = this.Row != null ? this.Row.id : this.originalRow.id;
			if (this.originalRow == null) //inserting
			{
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.id, AuditLogControlIds.AssessmentActionUnit.Id, null, this.Row.id, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.unitFk, AuditLogControlIds.AssessmentActionUnit.UnitFk, null, this.Row.unitFk, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.assessmentActionFk, AuditLogControlIds.AssessmentActionUnit.AssessmentActionFk, null, this.Row.assessmentActionFk, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.isDeleted, AuditLogControlIds.AssessmentActionUnit.IsDeleted, null, this.Row.isDeleted, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.modSyncState, AuditLogControlIds.AssessmentActionUnit.ModSyncState, null, this.Row.modSyncState, true, auditActionId);
			}
			else if (this.Row == null || hardDelete) //deleting
			{
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.id, AuditLogControlIds.AssessmentActionUnit.Id, this.originalRow.id, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.unitFk, AuditLogControlIds.AssessmentActionUnit.UnitFk, this.originalRow.unitFk, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.assessmentActionFk, AuditLogControlIds.AssessmentActionUnit.AssessmentActionFk, this.originalRow.assessmentActionFk, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.isDeleted, AuditLogControlIds.AssessmentActionUnit.IsDeleted, this.originalRow.isDeleted, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.modSyncState, AuditLogControlIds.AssessmentActionUnit.ModSyncState, this.originalRow.modSyncState, null, true, auditActionId);
			}
			else //updating
			{
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.id, AuditLogControlIds.AssessmentActionUnit.Id, this.originalRow.id, this.Row.id, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.unitFk, AuditLogControlIds.AssessmentActionUnit.UnitFk, this.originalRow.unitFk, this.Row.unitFk, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.assessmentActionFk, AuditLogControlIds.AssessmentActionUnit.AssessmentActionFk, this.originalRow.assessmentActionFk, this.Row.assessmentActionFk, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.isDeleted, AuditLogControlIds.AssessmentActionUnit.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentActionUnit_rowdata.ColumnNames.modSyncState, AuditLogControlIds.AssessmentActionUnit.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditActionId);
			}
		}

		/// <summary>
		/// Values are turned into invariant-culture strings, with null as an empty string, and
		/// compared as text; for example isDeleted false to true gives "False" and "True", which
		/// differ, so an item is added even when logAll is false.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var s1 = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			var s2 = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
			if (logAll || s1 != s2)
			{
				var logEntry = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, s1, s2, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(logEntry);
			}
		}


		/// <summary>
		/// Guid columns bind to this overload instead of the object one, because Guid converts to
		/// Guid? more closely than to object. Unlike the object overload, it also hands the new
		/// Guid to the log item.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			//Convert from Guids to String
			var s1 = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var s2 = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if (logAll || s1 != s2)
			{
				var logEntry = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, s1, s2, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(logEntry);
			}
		}
		#endregion
	}
}
