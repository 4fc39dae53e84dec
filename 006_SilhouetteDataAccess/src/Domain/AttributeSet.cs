/*
 * Wraps one attribute-set database row as a domain object that tracks its own changes and writes
 * field-level audit entries. Static factories and queries fetch rows through
 * Database.Instance.AttributeSet and wrap each one with Load(row), whose Row setter keeps a cloned
 * snapshot in originalRow unless the object is new. Property accessors read and write the live row
 * directly, so IsDirty is a comparison of the live row against that snapshot. Save and Delete
 * first diff originalRow against Row into audit items, hand them to AuditLog.LogChanges, and only
 * then insert, update or delete; Save refreshes the snapshot afterwards. Assignment rules decide
 * which assessment types a set may be attached to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Expression;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using LoggingType = Silhouette.DataAccess.Domain.LoggingType;

namespace Silhouette.DataAccess.Domain
{
	public class AttributeSet : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// The live row that all property accessors read and write; originalRow is the snapshot it
		/// is diffed against, and a null snapshot means the object counts as a creation in
		/// auditing.
		/// </summary>
		private AttributeSet_rowdata row;
		private AttributeSet_rowdata originalRow;

		/// <summary>
		/// Plain settable lists: Load and Save here neither fill nor persist them.
		/// </summary>
		public IReadOnlyList<AttributeSetValidation> Validations { get; set; }
		public IReadOnlyList<AttributeType> AttributeTypes { get; set; }

		public string Name { get { return this.Row.name; } set { this.Row.name = value; } }
		public string Description { get { return this.Row.description; } set { this.Row.description = value; } }
		public string ViewerInfo { get { return this.Row.viewerInfo; } set { this.Row.viewerInfo = value; } }
		public string EditorInfo { get { return this.Row.editorInfo; } set { this.Row.editorInfo = value; } }
		/// <summary>
		/// The enum is stored as a short, so it is cast in both directions and every enum value
		/// must fit in a short.
		/// </summary>
		public AttributeSetVersionType VersionType { get { return (AttributeSetVersionType)this.Row.versionType; } set { this.Row.versionType = (short)value; } }
		public DateTime? PublishDate { get { return this.Row.publishDate; } set { this.Row.publishDate = value; } }
		public Guid AttributeSetKey { get { return this.Row.attributeSetKey; } set { this.Row.attributeSetKey = value; } }
		/// <summary>
		/// Reads the field row directly rather than the Row property; both refer to the same
		/// object.
		/// </summary>
		public AttributeSetType AttributeSetType
		{
			get { return (AttributeSetType)this.row.type; }
			set { this.row.type = (short)value; }
		}

		public Guid? PatientNoteAssessmentTypeId
		{
			get { return this.row.patientNoteAssessmentTypeFk; }
			set { this.row.patientNoteAssessmentTypeFk = value; }
		}

		/// <summary>
		/// Identified by its fixed key, not by AttributeSetType, so every version sharing that key
		/// qualifies.
		/// </summary>
		public bool IsWoundStateSet
		{
			get { return this.AttributeSetKey == WoundStateConstants.WoundStateAttributeSetKey; }
		}

		/// <summary>
		/// The audit log items to be saved when an action is saved
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// Private, so instances come only from CreateNew or one of the Load overloads, and each of
		/// these sets Row.
		/// </summary>
		private AttributeSet()
		{
		}

		/// <summary>
		/// Maps one of four fixed assessment-type ids to the matching system set type; any other
		/// id, including a user-defined assessment type, throws.
		/// </summary>
		public static AttributeSetType GetSystemAttributeSetType(Guid assessmentTypeId)
		{
			if (assessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId)
			{
				return AttributeSetType.WoundState;
			}
			if (assessmentTypeId == DataAccessConstants.EncounterAssessmentTypeId)
			{
				return AttributeSetType.Encounter;
			}
			if (assessmentTypeId == DataAccessConstants.OrderAssessmentTypeId)
			{
				return AttributeSetType.Order;
			}
			if (assessmentTypeId == DataAccessConstants.MessageAssessmentTypeId)
			{
				return AttributeSetType.Message;
			}

			throw new ArgumentOutOfRangeException(nameof(assessmentTypeId),
				"Invalid system assessment type id");
		}

		/// <summary>
		/// Returns the raw row, not a wrapped AttributeSet.
		/// </summary>
		public static AttributeSet_rowdata GetAttributeSet(Guid attributeSetId)
		{
			return Database.Instance.AttributeSet.select(attributeSetId);
		}

		public static List<AttributeSet> GetAttributeSets(Guid assessmentTypeVersionId)
		{
			// Each row goes through Load(row), which snapshots it, so the returned objects start
			// clean with IsDirty false.
			return Database.Instance.AttributeSet.GetAttributeSets(assessmentTypeVersionId).Select(Load).ToList();
		}

		public static AttributeSet CreateNew()
		{
			var attributeSet = new AttributeSet();
			var attributeSetData = new AttributeSet_rowdata
			{
				name = "New Section",
				attributeSetKey = Guid.NewGuid()
			};
			// IsNew must be set before Row: the setter then leaves originalRow null, and the first
			// Save audits every field as created and inserts. Reversing the two lines would
			// snapshot the row and route the first Save to update.
			attributeSet.IsNew = true;
			attributeSet.Row = attributeSetData;

			return attributeSet;
		}

		public static AttributeSet Load(Guid attributeSetId, bool includeDeleted)
		{
			// A missing row makes Load(row) return null instead of throwing.
			var row = Database.Instance.AttributeSet.select(attributeSetId, includeDeleted);
			return Load(row);
		}

		public static List<AttributeSet> SelectAll(bool includeDeleted)
		{
			var rows = Database.Instance.AttributeSet.select(includeDeleted);
			var attributeSets = new List<AttributeSet>(rows.Count);
			foreach (var row in rows)
			{
				attributeSets.Add(Load(row));
			}

			return attributeSets;
		}

		public bool CanBeAssignedToAssessmentType(AssessmentType assessmentType)
		{
			return CanBeAssignedToAssessmentType(assessmentType.Id, assessmentType.AssessmentTypeType);
		}
		/// <summary>
		/// For PatientNotes the set must be of PatientNotes type and either unbound or bound to
		/// this very assessment type: with PatientNoteAssessmentTypeId null it returns true, and
		/// when it is bound to X but asked about Y it returns false. Wound also accepts the
		/// wound-state set by its key.
		/// </summary>
		public bool CanBeAssignedToAssessmentType(Guid assessmentTypeId, AssessmentType.Type assessmentTypeType)
		{
			switch (assessmentTypeType)
			{
				case AssessmentType.Type.PatientNotes:
					if (AttributeSetType != AttributeSetType.PatientNotes)
					{
						return false;
					}
					// If we have no patient note, or they are the same, we can assign.
					return PatientNoteAssessmentTypeId == null ||
						   PatientNoteAssessmentTypeId == assessmentTypeId;
				case AssessmentType.Type.Patient:
					return AttributeSetType == AttributeSetType.Patient;
				case AssessmentType.Type.Wound:
					return AttributeSetType == AttributeSetType.Wound
						   || this.AttributeSetKey == WoundStateConstants.WoundStateAttributeSetKey;
				case AssessmentType.Type.WoundState:
				case AssessmentType.Type.Order:
				case AssessmentType.Type.Encounter:
					// The expected type is derived from the id, so an Encounter request only
					// matches an Encounter set, and an id outside the four system ids throws here.
					var newType = GetSystemAttributeSetType(assessmentTypeId);
					return AttributeSetType == newType;
				default:
					// Any assessment-type kind not listed above throws instead of returning false.
					throw new ArgumentOutOfRangeException();
			}

		}

		public bool ExpressionIsValidForAttributeSetValidationRule(string expression)
		{
			// Attribute types are reloaded from the database by Id; the AttributeTypes property is
			// not consulted.
			var attributeTypes = AttributeType.SelectAttributeTypes(this.Id);
			var variables = Expression.FindVariableReferences(expression);
			foreach (var variable in variables)
			{
				// Only the attribute's variableName is lower-cased, so a variable reference
				// containing capitals never matches. Attribute types with no variableName are
				// skipped.
				bool found = attributeTypes
					.Where(n => n.Row.variableName != null && n.Row.variableName.ToLower() == variable)
					.Select(n => variable)
					.Any();
				if (!found)
				{
					return false;
				}
			}
			// An expression with no variable references passes.
			return true;
		}

		/// <summary>
		/// Sets with these keys must stay in place; CanRemoveSet checks membership by key, so every
		/// version of them is protected.
		/// </summary>
		private static readonly Guid[] NonRemovableSetKeys = new Guid[]
			{
				PatientDetailsIds.DetailsAttributeSetKey,
				WoundStateConstants.WoundStateAttributeSetKey
			};
		public bool CanRemoveSet()
		{
			return !NonRemovableSetKeys.Contains(this.AttributeSetKey);
		}
		/// <summary>
		/// Returns every version row that shares one attribute-set key, each wrapped through
		/// Load(row).
		/// </summary>
		public static IReadOnlyList<AttributeSet> GetAttributeSetsByAttributeSetKey(Guid attributeSetKey)
		{
			return Database.Instance.AttributeSet.GetAttributeSetsByAttributeSetKey(attributeSetKey).Select(Load).ToList();
		}

		public bool IsDraft()
		{
			// Both draft states count, whether modified or not; any other version type is not a
			// draft.
			return this.VersionType == AttributeSetVersionType.DraftModified || this.VersionType == AttributeSetVersionType.DraftNotModified;
		}

		public static IReadOnlyList<AttributeSet> GetAttributeSetsByType(AttributeSetType attributeSetType)
		{
			return Database.Instance.AttributeSet.GetAttributeSetsByType(attributeSetType).Select(Load).ToList();
		}

		public static IReadOnlyList<AttributeSet> GetAttributeSetsAssignablePatientNoteAssessmentType(Guid assessmentTypeId)
		{
			return Database.Instance.AttributeSet.GetAttributeSetsAssignablePatientNoteAssessmentType(assessmentTypeId).Select(Load).ToList();
		}
		#region IDomainObject
		public Guid Id => this.Row.id;
		public LoggingType LoggingType
		{
			get { return LoggingType.AttributeSet; }
		}
		public AttributeSet_rowdata Row
		{
			get { return this.row; }
			// Snapshots a clone only for existing objects so IsDirty and audit diffs have a
			// baseline. Setting null, or setting a row while IsNew, clears the snapshot.
			internal set
			{
				this.row = value;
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
		/// Derived from the row's server change time, so it only changes when that timestamp
		/// changes.
		/// </summary>
		public long Version => this.Row.serverChangeDate.ToUnixTimeTicks();
		public bool IsNew { get; protected set; }
		public bool IsDirty
		{
			get
			{
				// A new object is always dirty; otherwise the outcome depends on how the row class
				// implements Equals against the snapshot.
				var isDirty = this.IsNew;
				if (!isDirty)
				{
					isDirty = !this.row.Equals(this.originalRow);
				}
				return isDirty;
			}
		}

		/// <summary>
		/// Only the all-zero Guid counts as undefined.
		/// </summary>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		public static AttributeSet Load(Guid id)
		{
			return Load(Database.Instance.AttributeSet.select(id));
		}

		public static AttributeSet Load(AttributeSet_rowdata row)
		{
			// A null row yields null, so callers of the Load and query methods must handle null.
			if (null == row)
			{
				return null;
			}
			// IsNew is still false when the initializer assigns Row, so the setter takes the
			// snapshot.
			var it = new AttributeSet
			{
				Row = row
			};
			return it;
		}

		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Audit items are built and handed to AuditLog.LogChanges before the database
				// write. Passing false makes an existing object produce an update diff.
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
					Database.Instance.AttributeSet.insert(this.Row);
				}
				catch (Exception)
				{
					throw;
				}
				// Cleared only after insert returns, so a throwing insert leaves the object new
				// and a retry inserts again.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.AttributeSet.update(this.Row);
			}

			// Refreshing the snapshot makes IsDirty false and makes the next audit diff against
			// what was just saved.
			this.originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			// Logging defaults to on.
			Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				// A soft delete flags the live row first so the diff records isDeleted changing.
				// Without logging, the row is left unflagged and only the database call marks the
				// deletion.
				if (!hardDelete)
				{
					row.isDeleted = true;
				}
				// A hard delete logs every original value with an empty new value; a soft delete
				// logs only the changed fields. A new object with no snapshot is logged as a
				// creation.
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			Database.Instance.AttributeSet.delete(this.Row.id, hardDelete);
		}
		private void PopulateAuditItems(bool hardDelete)
		{
			// The user comes from the ambient AuditContext when one exists, otherwise from the
			// current ClaimsPrincipal.
			AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipalExtensions.GetAuditLogUser(System.Security.Claims.ClaimsPrincipal.Current);
			// The list is an instance field reused across calls, so clearing it keeps items from
			// an earlier Save or Delete from being logged twice.
			auditItems.Clear();
			// With neither row nor snapshot, the list stays empty and callers skip logging.
			if (this.Row == null && this.originalRow == null) return;
			Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

			string type = AuditLog.GetLoggingType(this.LoggingType);
			// Falls back to the snapshot's id when the live row has been cleared.
			Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;
			// No snapshot means creation: every field is logged with an empty old value, because
			// logAll is true.
			if (this.originalRow == null)
			{
				AddAuditItemIfRequired(identity, objectId, type, "id", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Id, null, this.Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "name", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Name, null, this.Row.name, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "description", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Description, null, this.Row.description, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "attributeSetKey", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.AttributeSetKey, null, this.Row.attributeSetKey, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "versionType", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.VersionType, null, this.Row.versionType, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "type", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Type, null, this.Row.type, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "patientNoteAssessmentTypeFk", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.PatientNoteAssessmentTypeFk, null, this.Row.patientNoteAssessmentTypeFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "publishDate", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.PublishDate, null, this.Row.publishDate, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "viewerInfo", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.ViewerInfo, null, this.Row.viewerInfo, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "editorInfo", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.EditorInfo, null, this.Row.editorInfo, true, auditLogActionId);
				return;
			}

			// Removal: every original value is logged with an empty new value.
			if (this.Row == null || hardDelete)
			{
				AddAuditItemIfRequired(identity, objectId, type, "id", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Id, this.originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "name", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Name, this.originalRow.name, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "description", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Description, this.originalRow.description, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "attributeSetKey", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.AttributeSetKey, this.originalRow.attributeSetKey, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "versionType", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.VersionType, this.originalRow.versionType, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "type", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Type, this.originalRow.type, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "patientNoteAssessmentTypeFk", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.PatientNoteAssessmentTypeFk, this.originalRow.patientNoteAssessmentTypeFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "publishDate", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.PublishDate, this.originalRow.publishDate, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "viewerInfo", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.ViewerInfo, this.originalRow.viewerInfo, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, type, "editorInfo", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.EditorInfo, this.originalRow.editorInfo, null, true, auditLogActionId);
				return;
			}

			// Update: logAll is false, so only fields whose string forms differ produce items. If
			// only name changed from "A" to "B", exactly one item is added.
			AddAuditItemIfRequired(identity, objectId, type, "id", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "name", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Name, this.originalRow.name, this.Row.name, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "description", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Description, this.originalRow.description, this.Row.description, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "attributeSetKey", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.AttributeSetKey, this.originalRow.attributeSetKey, this.Row.attributeSetKey, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "versionType", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.VersionType, this.originalRow.versionType, this.Row.versionType, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "type", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.Type, this.originalRow.type, this.Row.type, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "patientNoteAssessmentTypeFk", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.PatientNoteAssessmentTypeFk, this.originalRow.patientNoteAssessmentTypeFk, this.Row.patientNoteAssessmentTypeFk, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "publishDate", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.PublishDate, this.originalRow.publishDate, this.Row.publishDate, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "viewerInfo", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.ViewerInfo, this.originalRow.viewerInfo, this.Row.viewerInfo, false, auditLogActionId);
			AddAuditItemIfRequired(identity, objectId, type, "editorInfo", Silhouette.AuditLog.AuditLogControlIds.AttributeSet.EditorInfo, this.originalRow.editorInfo, this.Row.editorInfo, false, auditLogActionId);
		}
		/// <summary>
		/// Values are converted with the invariant culture so numbers and dates compare the same
		/// regardless of thread culture. Null becomes an empty string, so a null description
		/// compared with "" counts as unchanged. objectType is accepted but not passed on.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var strOldValue = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			var strNewValue = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			if (logAll || strOldValue != strNewValue)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, strOldValue, strNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(item);
			}
		}
		/// <summary>
		/// Calls whose values are Guid or Guid?, such as id, attributeSetKey and
		/// patientNoteAssessmentTypeFk, bind to this overload because Guid? is the more specific
		/// target. It formats with Guid.ToString and also passes the new Guid itself to LogItems,
		/// where the object overload passes null.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var strOldValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var strNewValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
			if (logAll || strOldValue != strNewValue)
			{
				var item = new AuditLog.LogItems(objectId,
					identity,
					auditLogControlId,
					objectProperty,
					strOldValue,
					strNewValue,
					NodaTime.SystemClock.Instance.GetCurrentInstant(),
					newValue,
					auditLogActionId);
				auditItems.Add(item);
			}
		}

		#endregion
	}
}
