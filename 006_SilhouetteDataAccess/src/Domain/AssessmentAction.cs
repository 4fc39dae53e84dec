/*
 * Wraps one AssessmentAction_rowdata row in typed properties, tracks edits against a snapshot of
 * that row, and writes field-level audit entries around each insert, update or delete through
 * Database.Instance.AssessmentAction. Instances come only from CreateNew, which marks them new
 * with no snapshot, or from Load, which takes a snapshot when the row is assigned. Save and Delete
 * call PopulateAuditItems. It picks a create, delete or edit branch from originalRow, Row and the
 * hardDelete flag, and fills the shared auditItems list through AddAuditItemIfRequired before
 * AuditLog.LogChanges sends it. Save then refreshes the snapshot, so IsDirty and later audits
 * compare against what was last written.
 */
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.DataAccess.Audit;

namespace Silhouette.DataAccess.Domain
{
	public class AssessmentAction : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		public static readonly Guid PatientAssessmentActionId = new Guid("839CD6FC-B97C-4FA3-8D86-243F7DFE0E9F");
		public static readonly Guid ProgressNoteAssessmentActionId = new Guid("A23BF163-A3C5-4ACC-A26A-9394535AB5E8");

		/// <summary>
		/// Current values; every property reads and writes this object directly.
		/// </summary>
		AssessmentAction_rowdata row;
		/// <summary>
		/// Snapshot of the row as last loaded or saved. It is null for an instance from CreateNew,
		/// and IsDirty and the edit audit branch compare against it.
		/// </summary>
		AssessmentAction_rowdata originalRow;
		/// <summary>
		/// Shared buffer that PopulateAuditItems clears at the start of each call, so it only ever
		/// holds the entries of the latest Save or Delete.
		/// </summary>
		readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// Private so instances are built only by CreateNew or Load, which set IsNew and the
		/// snapshot consistently.
		/// </summary>
		AssessmentAction() { }

		public AssessmentActionTriggerType TriggerType
		{
			// The stored int is cast without checking it, so a value with no matching member comes
			// back as an unnamed enum value rather than throwing.
			get { return (AssessmentActionTriggerType)row.triggerType; }
			set { row.triggerType = (int)value; }
		}

		public bool? AllUnits
		{
			get { return row.allUnits; }
			set { row.allUnits = value; }
		}

		public Guid? AssessmentTypeId
		{
			get { return row.assessmentTypeFk; }
			set { row.assessmentTypeFk = value; }
		}

		public string Condition
		{
			get { return row.condition; }
			set { row.condition = value; }
		}

		public string Description
		{
			get { return row.description; }
			set { row.description = value; }
		}

		public AssessmentActionStatus Status
		{
			get { return (AssessmentActionStatus)row.status; }
			// Status is kept as a short in the row, unlike the other enums, which are stored as
			// int.
			set { row.status = (short)value; }
		}

		public string Name
		{
			get { return row.name; }
			set { row.name = value; }
		}

		public AssessmentActionOutputType Type
		{
			get { return (AssessmentActionOutputType)row.actionType; }
			set { row.actionType = (int)value; }
		}

		/// <summary>Min version of a definition this action applies to; null means applies to all definitions </summary>
		public int? MinDefinitionVersion
		{
			// Goes through the Row property rather than the field; both refer to the same object.
			get { return Row.minDefinitionVersion; }
			set { Row.minDefinitionVersion = value; }
		}
		/// <summary>Max version of a definition this action applies to; null means applies to all definitions </summary>
		public int? MaxDefinitionVersion
		{
			get { return Row.maxDefinitionVersion; }
			set { Row.maxDefinitionVersion = value; }
		}

		public static AssessmentAction CreateNew(
			Guid? id,
			string name,
			AssessmentActionOutputType outputType,
			AssessmentActionStatus status,
			AssessmentActionTriggerType triggerType,
			string condition,
			bool? allUnits,
			string description,
			Guid? assessmentTypeId = null,
			int? minDefinitionVersion = null,
			int? maxDefinitionVersion = null)
		{
			// IsNew is set in the initializer before Row is assigned, so the Row setter sees a new
			// object and leaves originalRow null. Reversing the order would give a new object a
			// snapshot and send its first save down the edit audit branch.
			var instance = new AssessmentAction { IsNew = true };
			// An id is generated when none is given. The server change date starts at
			// Instant.MinValue, and the sync state starts as New.
			instance.Row = new AssessmentAction_rowdata(id ?? Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue)
			{ name = name, actionType = (int)outputType, status = (short)status, 
			triggerType = (int)triggerType, condition = condition, allUnits = allUnits, description = description,
			assessmentTypeFk = assessmentTypeId, minDefinitionVersion = minDefinitionVersion, maxDefinitionVersion = maxDefinitionVersion };
			return instance;
		}

		public static AssessmentAction Load(Guid id, bool includeDeleted)
		{
			// Returns null when the select finds no row, because Load(row) maps a null row to
			// null.
			return Load(Database.Instance.AssessmentAction.select(id, includeDeleted));
		}

		public static IList<AssessmentAction> SelectByAssessmentType(Guid assessmentTypeId, bool includeDeleted = false)
		{
			// Each row returned is wrapped through Load(row), so every result gets its own
			// snapshot.
			return Database.Instance.AssessmentAction.SelectByAssessmentType(assessmentTypeId, includeDeleted).Select(Load).ToList();
		}

		public static IList<AssessmentAction> SelectByRecipientGroup(Guid recipientGroupId, bool includeDeleted = false)
		{
			return Database.Instance.AssessmentAction.SelectByRecipientGroup(recipientGroupId, includeDeleted).Select(Load).ToList();
		}

		public static IList<AssessmentAction> SelectAll(bool includeDeleted)
		{
			return Database.Instance.AssessmentAction.select(includeDeleted).Select(Load).ToList();
		}

		public Guid Id
		{
			get { return Row.id; }
		}

		public LoggingType LoggingType
		{
			get { return LoggingType.AssessmentAction; }
		}

		public AssessmentAction_rowdata Row
		{
			get { return row; }
			// Assigning a row to an existing object stores a Clone(false) of it as the baseline.
			// Assigning null, or assigning to a new object, clears the baseline instead.
			internal set
			{
				row = value;
				if (value != null && !IsNew)
				{
					originalRow = value.Clone(false);
				}
				else
				{
					originalRow = null;
				}

			}
		}

		public long Version
		{
			// For a row built by CreateNew this is the tick count of Instant.MinValue until the
			// stored serverChangeDate is replaced.
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}


		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			get
			{
				// A new object always counts as dirty. Otherwise the result depends on the
				// rowdata's Equals against the snapshot.
				var result = IsNew;
				if (!result)
					result = !row.Equals(originalRow);
				return result;
			}
		}


		public static bool IsUndefinedId(Guid id)
		{
			// Only Guid.Empty counts as undefined.
			return id.Equals(Guid.Empty);
		}

		public static AssessmentAction Load(Guid id)
		{
			// Same as Load(id, includeDeleted) but uses the select overload without the flag.
			return Load(Database.Instance.AssessmentAction.select(id));                                  
		}

		public static AssessmentAction Load(AssessmentAction_rowdata row)
		{
			// A missing row gives null rather than an empty wrapper, so callers must check the
			// result.
			if (row == null) return null;
			return new AssessmentAction { Row = row };
		}

		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Passing false makes a new object take the create branch and an existing one take
				// the edit branch. The audit is produced and logged before the database write.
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
					Database.Instance.AssessmentAction.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				// Cleared only after insert returns, so an insert that throws leaves the object
				// new and a later Save tries insert again.
				IsNew = false;
			}
			else
			{
				Database.Instance.AssessmentAction.update(Row);
			}
			// Resetting the baseline makes IsDirty false again and keeps the next edit audit from
			// repeating changes already logged.
			originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			// Defaults to writing audit entries.
			Delete(hardDelete, true); // log everything by default.
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// For a soft delete the flag is set before auditing, so the edit branch
					// records isDeleted changing from False to True. When logChanges is false the
					// row's flag is left as it was.
					Row.isDeleted = true;
				}
				// A hard delete takes the delete branch and logs every old value with an empty new
				// value.
				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			// The row and snapshot are not changed here, so the object still holds its last values
			// after the delete.
			Database.Instance.AssessmentAction.delete(Row.id, hardDelete);
		}

		private void PopulateAuditItems(bool hardDelete)
		{
			// The user from the ambient audit context is preferred; otherwise the user is derived
			// from the current claims principal.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			auditItems.Clear();

			// With neither a current row nor a snapshot there is nothing to compare, so the list
			// stays empty.
			if (Row == null && originalRow == null)
				return;

			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(LoggingType);
			// Falls back to the snapshot id when the current row is gone.
			var objectId = Row != null ? Row.id : originalRow.id;

			// Create a new entry.
			if (originalRow == null)
			{
				// With logAll true every field is logged, with an empty old value, even when the
				// new value is null. Each call with a Guid new value binds to the Guid? overload;
				// the others bind to the object overload.
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AssessmentAction.Id,
					default(Guid?), Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "actionType", AuditLogControlIds.AssessmentAction.ActionType,
					null, Row.actionType, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "triggerType", AuditLogControlIds.AssessmentAction.TriggerType,
					null, Row.triggerType, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.AssessmentAction.Name,
					null, Row.name, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "condition", AuditLogControlIds.AssessmentAction.Condition,
					null, Row.condition, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "allUnits", AuditLogControlIds.AssessmentAction.AllUnits,
					null, Row.allUnits, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AssessmentAction.Description,
					null, Row.description, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeFk", AuditLogControlIds.AssessmentAction.AssessmentTypeFk,
					default(Guid?), Row.assessmentTypeFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.AssessmentAction.IsDeleted,
					null, Row.isDeleted, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AssessmentAction.ModSyncState,
					null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "minDefinitionVersion", AuditLogControlIds.AssessmentAction.MinDefinitionVersion,
					null, Row.minDefinitionVersion, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "maxDefinitionVersion", AuditLogControlIds.AssessmentAction.MaxDefinitionVersion,
					null, Row.maxDefinitionVersion, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.AssessmentAction.Status,
					null, Row.status, true, auditLogActionId);

			}
			// Delete a record.
			else if (Row == null || hardDelete)
			{
				// Mirror of the create branch: each old value is logged against an empty new
				// value, again with logAll true.
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AssessmentAction.Id,
					originalRow.id, default(Guid?), true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "actionType", AuditLogControlIds.AssessmentAction.ActionType,
					originalRow.actionType, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "triggerType", AuditLogControlIds.AssessmentAction.TriggerType,
					originalRow.triggerType, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.AssessmentAction.Name,
					originalRow.name, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "condition", AuditLogControlIds.AssessmentAction.Condition,
					originalRow.condition, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "allUnits", AuditLogControlIds.AssessmentAction.AllUnits,
					originalRow.allUnits, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AssessmentAction.Description,
					originalRow.description, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeFk", AuditLogControlIds.AssessmentAction.AssessmentTypeFk,
					originalRow.assessmentTypeFk, default(Guid?), true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.AssessmentAction.IsDeleted,
					originalRow.isDeleted, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AssessmentAction.ModSyncState,
					originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "minDefinitionVersion", AuditLogControlIds.AssessmentAction.MinDefinitionVersion,
					originalRow.minDefinitionVersion, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "maxDefinitionVersion", AuditLogControlIds.AssessmentAction.MaxDefinitionVersion,
					originalRow.maxDefinitionVersion, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.AssessmentAction.Status,
					originalRow.status, null, true, auditLogActionId);
			}
			// Edit
			else
			{

				// logAll is false here, so only fields whose text form changed are logged. For
				// example, name "A" to "A" adds nothing, while allUnits null to false compares ""
				// with "False" and adds an entry.
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AssessmentAction.Id,
					originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "actionType", AuditLogControlIds.AssessmentAction.ActionType,
					originalRow.actionType, Row.actionType, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "triggerType", AuditLogControlIds.AssessmentAction.TriggerType,
					originalRow.triggerType, Row.triggerType, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.AssessmentAction.Name,
					originalRow.name, Row.name, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "condition", AuditLogControlIds.AssessmentAction.Condition,
					originalRow.condition, Row.condition, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "allUnits", AuditLogControlIds.AssessmentAction.AllUnits,
					originalRow.allUnits, Row.allUnits, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AssessmentAction.Description,
					originalRow.description, Row.description, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeFk", AuditLogControlIds.AssessmentAction.AssessmentTypeFk,
					originalRow.assessmentTypeFk, Row.assessmentTypeFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.AssessmentAction.IsDeleted,
					originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AssessmentAction.ModSyncState,
					originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "minDefinitionVersion", AuditLogControlIds.AssessmentAction.MinDefinitionVersion,
					originalRow.minDefinitionVersion, Row.minDefinitionVersion, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "maxDefinitionVersion", AuditLogControlIds.AssessmentAction.MaxDefinitionVersion,
					originalRow.maxDefinitionVersion, Row.maxDefinitionVersion, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.AssessmentAction.Status,
					originalRow.status, Row.status, false, auditLogActionId);

			}
		}

		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
			Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// Null becomes an empty string and other values are formatted with the invariant
			// culture. So a description going from null to "" produces the same text on both sides
			// and no entry in the edit branch.
			var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

			if (logAll || oldValueString != newValueString)
			{
				// Each entry is stamped with the current instant when it is built, not when the
				// list is later logged.
				AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty.ToString(), oldValueString,
					newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(item);
			}
		}
		/// <summary>
		/// Guid overload: it formats with Guid.ToString and also passes the new Guid? itself to
		/// LogItems, which the object overload passes as null.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
			Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// A null Guid? becomes an empty string, so Guid.Empty and null still differ here
			// ("00000000-…" versus "").
			var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if (logAll || oldValueString != newValueString)
			{
				AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId,
					objectProperty.ToString(), oldValueString,
					newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(item);
			}
		}
	}
}
