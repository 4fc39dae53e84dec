using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
  public class AssessmentType : IDomainObject, ISoftDeletableDomainObject, IVersioned
  {
    public static AssessmentType CreateNew()
    {
      RowClasses.AssessmentType_rowdata newRow = new RowClasses.AssessmentType_rowdata();
      // The object initializer assigns IsNew before Row, so the Row setter sees IsNew as true and
      // leaves originalRow null. Swapping these two lines would snapshot the blank row, and the
      // first save would then audit only fields that differ from the defaults instead of every
      // field.
      AssessmentType result = new AssessmentType
      {
        IsNew = true,
        Row = newRow
      };
      return result;
    }

    /// <summary>
    /// These are bit flags that can be combined. For example, SilhouetteLite | SilhouetteMobile is
    /// 2 + 8 = 10, and All is 15.
    /// </summary>
    [Flags]
    public enum ApplicationRights
    {
      None = 0,
      SilhouetteCentral = 1,
      SilhouetteLite = 2,
      SilhouetteLitePlus = 4,
      SilhouetteMobile = 8,

      All = SilhouetteCentral | SilhouetteLite | SilhouetteLitePlus | SilhouetteMobile,

      // The client-id mapping's names for the central and mobile bits.
      Silhouette = SilhouetteCentral,
      Galtetec = SilhouetteMobile
    }

    /// <summary>
    /// The value is persisted as its int position, from PatientNotes = 0 to Message = 6. Reordering
    /// or inserting members would change the meaning of stored rows.
    /// </summary>
    public enum Type
    {
      PatientNotes,
      Patient,
      Wound,
      WoundState,
      Order,
      Encounter,
      Message,

      // Names the API uses for the kinds above: one stored value each.
      Note = PatientNotes,
      PatientNote = PatientNotes,
      Assessment = Patient,
      PatientAssessment = Patient,
      Standard = Patient,
      WoundAssessment = Wound,
      W = Wound,
      StatusChange = WoundState,
      AttributeOnlyAssessment = WoundState,
      Series = WoundState,
      OrderNotes = Order,

      // Kinds the API names that stand apart from every kind above.
      Skin = 7,
      Inspection = 8,
      Analytic = 9,
      Dressing = 10,
      Examination = 11,
      Surgery = 12,
      Treatment = 13
    };

    public Type AssessmentTypeType
    {
      // Any stored int maps to a Type here, including values that have no named member.
      get => (Type) Row.type;
      set => Row.type = (int) value;
    }

    public string Abbreviation
    {
      get => row.abbreviation;
      set => row.abbreviation = value;
    }

    public ApplicationRights ApplicationRightsProp
    {
      get => (ApplicationRights)row.applicationRights;
      // The value is stored as a short, and the combined flags (at most 15) fit within that range.
      set => row.applicationRights = (short)((int)value);
    }

    public int OrderIndex
    {
      get => Row.orderIndex;
      set => Row.orderIndex = value;
    }

    public bool CanIncludeInProgressNote
    {
      get => Row.canIncludeInProgressNote;
      set => Row.canIncludeInProgressNote = value;
    }

    public bool IsAllNotesIncluded
    {
      get => Row.isAllNotesIncluded;
      set => Row.isAllNotesIncluded = value;
    }

    public static List<AssessmentType> SelectAll(bool includeDeleted = false)
    {
      // Each row is wrapped by Load(row), so every item returned starts clean with its own
      // snapshot.
      return Database.Instance.AssessmentType.SelectAll(includeDeleted).Select(Load).ToList();
    }

    public static AssessmentType Load(Guid assessmentTypeId, bool includeDeleted)
    {
      RowClasses.AssessmentType_rowdata row = Database.Instance.AssessmentType.select(assessmentTypeId, includeDeleted);
      // This returns null when no row is found.
      return Load(row);
    }

    public static List<AssessmentType> SelectActiveByName(string assessmentTypeName)
    {
      return Database.Instance.AssessmentType.SelectActiveByName(assessmentTypeName).Select(Load).ToList();
    }

    private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

    /// <summary>
    /// Gets the id of the entity.
    /// </summary>
    /// <value>
    /// The id of the entity.
    /// </value>
    public Guid Id => Row.id;

    /// <summary>
    /// Gets the type of logging.
    /// </summary>
    /// <value>
    /// The type of logging.
    /// </value>
    public LoggingType LoggingType => LoggingType.AssessmentType;

    private RowClasses.AssessmentType_rowdata row;

    // A clone of the row data last time the object was loaded or saved. Used to determine whether there have been changes made to the row. If it's null then assume there have been changes.
    private RowClasses.AssessmentType_rowdata originalRow;

    /// <summary>
    /// Gets the row.
    /// </summary>
    /// <value>
    /// The row.
    /// </value>
    public RowClasses.AssessmentType_rowdata Row
    {
      get => row;
      // The setter is internal so that only this assembly can replace the row and reset the
      // change-tracking baseline.
      internal set
      {
        row = value;

        // Clone the row to save comparing the original (saved version) to current. If row is null assume it's being cleared so set the originalValue to null.
        if (value != null && !IsNew)
        {
          // Makes deep copy of the row so we have a point in time image of what the data was like when we last saved.
          originalRow = value.Clone(false);
        }
        else
        {
          originalRow = null;
        }
      }
    }

    /// <summary>
    /// Gets an identifier for the current state of the object for the purpose of concurrency control.
    /// Most implementations will return the update timestamp.
    /// </summary>
    /// <returns></returns>
    public long Version => Row.serverChangeDate.ToUnixTimeTicks();

    /// <summary>
    /// Gets a value indicating whether this instance is new.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is new; otherwise, <c>false</c>.
    /// </value>
    public bool IsNew { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether this instance is dirty (has unsaved changes).
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
    /// </value>
    public bool IsDirty => IsNew || !row.Equals(originalRow);

    #region Static accessors

    /// <summary>
		/// Gets a value indicating whether the GUID id is an 'Undefined'id.
		/// </summary>
		public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

    /// <summary>
		/// Loads the specified GUID id.
		/// </summary>
		public static AssessmentType Load(Guid id) => Load(Database.Instance.AssessmentType.select(id));

    /// <summary>
		/// Loads the specified row.
		/// </summary>
		public static AssessmentType Load(RowClasses.AssessmentType_rowdata row)
		{
		  if (row == null) return null;
      // IsNew stays false here, so the Row setter takes a deep copy as the baseline for IsDirty
      // and for the audit diff on the next save.
      return new AssessmentType {Row = row};
    }

		#endregion Static accessors

    /// <summary>
    /// Makes this instance persistent (stores its state to the persistent store).
    /// If the instance is dirty it will save any changes to the persistent store.
    /// </summary>
    public void Save(bool logChanges)
    {
      // The audit entries are built and written before the insert or update, while Row still holds
      // the values being saved.
      if (logChanges)
      {
        // Do this before Insert() or Update() so that Row is not null
        PopulateAuditItems(false);

        if (auditItems.Count > 0)
        {
          AuditLog.LogChanges(auditItems);
        }
      }

      if (IsNew)
      {
        // Insert the record.

        try
        {
          Database.Instance.AssessmentType.insert(Row);
        }
        catch (Exception)
        {
          throw;
        }

        // IsNew is cleared only after the insert returns. If the insert throws, the object stays
        // new and a retry inserts again.
        IsNew = false;
      }
      else
      {
        // Update the record.
        Database.Instance.AssessmentType.update(Row);
      }

      // The snapshot is refreshed after a successful write, so IsDirty becomes false and the next
      // save audits only later edits.
      originalRow = row.Clone(false);
    }

    /// <summary>
    /// Deletes the instance from persistent storage.
    /// </summary>
    public void Delete(bool hardDelete)
    {
      Delete(hardDelete, true);
    }

    public void Delete(bool hardDelete, bool logChanges)
    {
      if (logChanges)
      {
        // Mark the row as deleted so the soft delete shows up in the audit items.
        if (!hardDelete)
        {
          row.isDeleted = true;
        }

        // Do this before Delete() so that Row is not null
        PopulateAuditItems(hardDelete);

        if (auditItems.Count > 0)
        {
          AuditLog.LogChanges(auditItems);
        }
      }

      // The database call runs whether or not logging was requested, and originalRow is left as it
      // was.
      Database.Instance.AssessmentType.delete(Row.id, hardDelete);
    }

    private void PopulateAuditItems(bool hardDelete)
    {
      // The user is taken from the ambient audit context when one exists, and otherwise from the
      // current claims principal.
      AuditLogUser identity = AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

      // The list is cleared on every call so that entries already sent to AuditLog are not sent
      // again by a later Save or Delete on the same instance.
      auditItems.Clear();
      if (Row == null && originalRow == null)
      {
        return;
      }

      Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

      string objectType = AuditLog.GetLoggingType(LoggingType);
      // Row can be null only when originalRow is not, because of the early return above.
      Guid objectId = Row != null ? Row.id : originalRow.id;

      // With no snapshot the record is treated as brand new, and every field is logged with an
      // empty old value whether or not it changed.
      if (originalRow == null)
      {
        AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Id, null, Row.id, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "type", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Type, null, Row.type, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "orderIndex", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.OrderIndex, null, Row.orderIndex, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "applicationRights", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.ApplicationRights, null, Row.applicationRights, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "abbreviation", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Abbreviation, null, Row.abbreviation, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "canIncludeInProgressNote", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.CanIncludeInProgressNote, null, Row.canIncludeInProgressNote, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "isAllNotesIncluded", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.IsAllNotesIncluded, null, Row.isAllNotesIncluded, true, auditLogActionId);
      }
      else if (Row == null || hardDelete)
      {
        AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Id, originalRow.id, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "type", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Type, originalRow.type, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "orderIndex", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.OrderIndex, originalRow.orderIndex, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "applicationRights", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.ApplicationRights, originalRow.applicationRights, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "abbreviation", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Abbreviation, originalRow.abbreviation, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "canIncludeInProgressNote", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.CanIncludeInProgressNote, originalRow.canIncludeInProgressNote, null, true, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "isAllNotesIncluded", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.IsAllNotesIncluded, originalRow.isAllNotesIncluded, null, true, auditLogActionId);
      }
      else
      {
        // In a normal update only fields whose string form differs are logged, so an unchanged
        // save writes no audit entries.
        bool logAll = false;

        AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Id, originalRow.id, Row.id, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "type", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Type, originalRow.type, Row.type, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "orderIndex", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.OrderIndex, originalRow.orderIndex, Row.orderIndex, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.ModSyncState, originalRow.modSyncState, Row.modSyncState, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.IsDeleted, originalRow.isDeleted, Row.isDeleted, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "applicationRights", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.ApplicationRights, originalRow.applicationRights, Row.applicationRights, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "abbreviation", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.Abbreviation, originalRow.abbreviation, Row.abbreviation, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "canIncludeInProgressNote", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.CanIncludeInProgressNote, originalRow.canIncludeInProgressNote, Row.canIncludeInProgressNote, logAll, auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, "isAllNotesIncluded", Silhouette.AuditLog.AuditLogControlIds.AssessmentType.IsAllNotesIncluded, originalRow.isAllNotesIncluded, Row.isAllNotesIncluded, logAll, auditLogActionId);
      }
    }

    private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
    {
      // Values are compared by their invariant-culture string, and null becomes an empty string.
      // For example, true becomes "True", and a short 10 and an int 10 compare equal.
      string oldValueAsString = oldValue != null ? System.Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
      string newValueAsString = newValue != null ? System.Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

      if (logAll || (oldValueAsString != newValueAsString))
      {
        AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueAsString, newValueAsString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
        auditItems.Add(logItem);
      }
    }

    /// <summary>
    /// Guid values such as the id bind to this overload rather than the object one, because Guid?
    /// is the better conversion. The new Guid is also passed to the log item.
    /// </summary>
    private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
    {
      string oldValueAsString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
      string newValueAsString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

      if (logAll || (oldValueAsString != newValueAsString))
      {
        AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueAsString, newValueAsString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
        auditItems.Add(logItem);
      }
    }
  }
}
