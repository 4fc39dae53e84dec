using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Globalization;

using NodaTime;
using Silhouette.Shared.Security;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain
{
  using Silhouette.DataAccess.Framework;

  // Domain class
  // Database table: TimelineSummary
  public class TimelineSummary: IDomainObject, ISoftDeletableDomainObject, IVersioned
  {
    #region Properties

    /// <summary>
    /// The property name keeps its spelling as declared; renaming it changes the public surface
    /// seen by every caller.
    /// </summary>
    public Guid AsseessmentTypeVersionId => Row.assessmentTypeVersionFk;
    public Guid AttributeTypeId => Row.attributeTypeFk;
    public string Label => Row.label;
    /// <summary>
    /// Backing field for Row; it stays null until CreateNew or Load assigns a row, so every
    /// property that reads Row throws before then.
    /// </summary>
    private TimelineSummary_rowdata row = null;




    #endregion

    #region Methods

    /// <summary>
    /// Each returned row passes through Load, so the objects start clean, with originalRow cloned
    /// for dirty tracking and audit diffs.
    /// </summary>
    public static List<TimelineSummary> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId)
    {
      return Database.Instance.TimelineSummary.SelectByAssessmentTypeVersion(assessmentTypeVersionId)
          .Select(Load).ToList();
    }

    public static List<TimelineSummary> SelectByAttributeType(Guid attributeTypeId)
    {
      return Database.Instance.TimelineSummary.SelectByAttributeType(attributeTypeId)
          .Select(Load).ToList();
    }

    /// <summary>
    /// includeDeleted is handed to the row select, so soft-deleted entries can be loaded when asked
    /// for; a missing row yields null, not an exception.
    /// </summary>
    public static TimelineSummary Load(Guid id, bool includeDeleted)
    {
      return Load(Database.Instance.TimelineSummary.select(id, includeDeleted));
    }

    // creates brand new record
    public static TimelineSummary CreateNew(Guid assessmentTypeVersionId, Guid attributetypeId, string label, int orderIndex) 
    {
      // The object is built before the row so that IsNew can be set first; the Row setter reads
      // IsNew to decide whether to snapshot.
      var dataObject = new TimelineSummary();

      // set default values for fields
      TimelineSummary_rowdata row = new TimelineSummary_rowdata()
      {
        
        assessmentTypeVersionFk = assessmentTypeVersionId,
        attributeTypeFk = attributetypeId,
        label = label,
        orderIndex = orderIndex


      };

      // IsNew must be true before Row is assigned, otherwise the setter clones the row as an
      // original and the first save is audited as an update instead of a full first save.
      dataObject.IsNew = true;
      dataObject.Row = row;

      return dataObject;
    }

    #endregion


    #region Base Framework Code !DO NOT MODIFY!

    //do not delete/change following code
    #region Instance methods

    // instance data
    private TimelineSummary_rowdata originalRow = null;

    // generated code
    public Guid Id => Row.id;
    public LoggingType LoggingType => LoggingType.TimelineSummary;

    public TimelineSummary_rowdata Row
    {
      get
      {
        // Row and row are the same field; the audit code reads both and relies on that.
        return row;
      }
      internal set
      {
        // Assigning a row resets the audit baseline: a loaded row is cloned as originalRow, a new
        // one leaves originalRow null so the next audit logs every column.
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

    /// <summary>
    /// Version follows serverChangeDate only, so edits made in memory do not change it until the
    /// row is saved and reloaded.
    /// </summary>
    public long Version => Row.serverChangeDate.ToUnixTimeTicks();
    public bool IsNew { get; protected set; }

    public bool IsDirty
    {
      get
      {
        bool result = IsNew;
        if (!result)
        {
          // Dirtiness depends on the row type's Equals against the snapshot; if Row was never set
          // this dereferences null.
          result = !row.Equals(originalRow);
        }
        return result;
      }
    }

    public static bool IsUndefinedId(Guid id)
    {
      return id.Equals(Guid.Empty);
    }

    #endregion

    #region Static methods (loading)

    public static TimelineSummary Load(Guid id)
    {
      return Load(Database.Instance.TimelineSummary.select(id));
    }
    #endregion

    #region Factory method


    // loads object from existing row
    public static TimelineSummary Load(TimelineSummary_rowdata row)
    {
      // A missing row gives null rather than an empty object, so callers of the Load overloads
      // must check for null.
      if (row == null)
        return null;

      var dataObject = new TimelineSummary();
      dataObject.Row = row;

      return dataObject;
    }
    #endregion

    #region Save & Delete

    public void Save(bool logChanges)
    {
      //audit
      if (logChanges) {
        // The audit is built and written before the insert or update; if the database call then
        // throws, the audit entries are already logged.
        PopulateAuditItems(false);
        if (auditItems.Count > 0) {
          AuditLog.LogChanges(auditItems);
        }
      }

      if (IsNew)
      {
        try
        {
          Database.Instance.TimelineSummary.insert(Row);
        }
        catch (Exception)
        {
          // Rethrowing leaves IsNew true after a failed insert, so a retry inserts again rather
          // than updating a row that was never written.
          throw;
        }
        IsNew = false;
      }
      else
      {
        Database.Instance.TimelineSummary.update(Row);
      }

      //save duplicate as original
      originalRow = row.Clone(false);
    }

    public void Delete(bool hardDelete)
    {
      Delete(hardDelete, true);
    }

    public void Delete(bool hardDelete, bool logChanges)
    {
      if (logChanges) {
        if (!hardDelete) {
          // The soft-delete flag is set on the in-memory row only when logging, so the audit shows
          // isDeleted changing from false to true; without logging the row object keeps its old
          // flag.
          row.isDeleted = true;
        }

        PopulateAuditItems(hardDelete);
        if (auditItems.Count > 0) {
          AuditLog.LogChanges(auditItems);
        }
      }

      // The delete goes by id only, so any other unsaved edits on Row are not written here.
      Database.Instance.TimelineSummary.delete(Row.id, hardDelete);
    }
    #endregion

    #region Audit Log

    /// <summary>
    /// The list is reused for each save or delete and cleared at the start of PopulateAuditItems,
    /// so entries from a previous call never carry over.
    /// </summary>
    private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

    private void PopulateAuditItems(bool hardDelete)
    {
      // A user set in the ambient audit context takes priority over the current thread's claims
      // principal.
      AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
      auditItems.Clear();

      if ((this.Row == null) && (this.originalRow == null))
        return; // Shunderstood... nothing to log!

      Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

      string LogType = AuditLog.GetLoggingType(this.LoggingType);
      // The tracking id is taken from the current row when present, so a record with no row falls
      // back to the snapshot id.
      Guid auditTrackingId = this.Row != null ? this.Row.id : this.originalRow.id;
      
      // No snapshot means the record is new, so each column is logged from empty to its current
      // value with logAll set.
      if (this.originalRow == null)
      {
        // existing record saved for the first time
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.id, AuditLogControlIds.TimelineSummary.Id, null, this.Row.id, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.assessmentTypeVersionFk, AuditLogControlIds.TimelineSummary.AssessmentTypeVersionFk, null, this.Row.assessmentTypeVersionFk, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.attributeTypeFk, AuditLogControlIds.TimelineSummary.AttributeTypeFk, null, this.Row.attributeTypeFk, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.label, AuditLogControlIds.TimelineSummary.Label, null, this.Row.label, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.orderIndex, AuditLogControlIds.TimelineSummary.OrderIndex, null, this.Row.orderIndex, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.isDeleted, AuditLogControlIds.TimelineSummary.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
  
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.modSyncState, AuditLogControlIds.TimelineSummary.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
        return;
      }

      // A hard delete logs every original value with an empty new value, even though Row still
      // holds data.
      if (((this.Row == null) | hardDelete))
      {
        // when a record with actual data is replaced by a null record, then we log all columns original val to null
        // and new val is null, then hardicode all the fields code
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.id, AuditLogControlIds.TimelineSummary.Id, this.originalRow.id, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.assessmentTypeVersionFk, AuditLogControlIds.TimelineSummary.AssessmentTypeVersionFk, this.originalRow.assessmentTypeVersionFk, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.attributeTypeFk, AuditLogControlIds.TimelineSummary.AttributeTypeFk, this.originalRow.attributeTypeFk, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.label, AuditLogControlIds.TimelineSummary.Label, this.originalRow.label, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.orderIndex, AuditLogControlIds.TimelineSummary.OrderIndex, this.originalRow.orderIndex, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.isDeleted, AuditLogControlIds.TimelineSummary.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
  
        AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.modSyncState, AuditLogControlIds.TimelineSummary.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
      }
      else
      {
      // default lof all fields code
      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.id, AuditLogControlIds.TimelineSummary.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.assessmentTypeVersionFk, AuditLogControlIds.TimelineSummary.AssessmentTypeVersionFk, this.originalRow.assessmentTypeVersionFk, this.Row.assessmentTypeVersionFk, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.attributeTypeFk, AuditLogControlIds.TimelineSummary.AttributeTypeFk, this.originalRow.attributeTypeFk, this.Row.attributeTypeFk, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.label, AuditLogControlIds.TimelineSummary.Label, this.originalRow.label, this.Row.label, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.orderIndex, AuditLogControlIds.TimelineSummary.OrderIndex, this.originalRow.orderIndex, this.Row.orderIndex, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.isDeleted, AuditLogControlIds.TimelineSummary.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);

      AddAuditItemIfRequired(user, auditTrackingId, LogType, TimelineSummary_rowdata.Columns.modSyncState, AuditLogControlIds.TimelineSummary.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
      }

    }

    /*
       ObjectId  Description
      ------------ ------------------------------------------------
      TimelineSummary id (record) saved for first time
         column id: lof all (first save)
         column assessmentTypeVersionFk: lof all (first save)
         column attributeTypeFk: lof all (first save)
         column label: lof all (first save)
         column orderIndex: lof all (first save)
         column isDeleted: lof all (first save)
         column serverChangeDate: no lof (handled by sync)
         column modSyncState: lof all (first save)

      TimelineSummary id (record) fully replaced by new data
         column id: Log all vlaues original data
         column assessmentTypeVersionFk: Log all vlaues original data
         column attributeTypeFk: Log all vlaues original data
         column label: Log all vlaues original data
         column orderIndex: Log all vlaues original data
         column isDeleted: Log all vlaues original data
         column serverChangeDate: no lof (handled by sync)
         column modSyncState: Log all vlaues original data

      TimelineSummary id (record) partially updated
         column  idlof changed values
         column  assessmentTypeVersionFklof changed values
         column  attributeTypeFklof changed values
         column  labello lof changed values
         column  orderIndexlof changed values
         column  isDeletedlof changed values
         column  serverChangeDateno lof (handled by sync)
        column  modSyncStatelof changed values
      */

      private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
      {
        // Invariant culture keeps numbers and booleans stable across server locales, so a value
        // that did not change never looks changed through formatting.
        string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
        string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
      
        // Always add it for a first save
        // Otherwise only if it has changed
        if (logAll || (oldValueString != newValueString))
        {
          AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
          auditItems.Add(auditItem);
        }
      }

      private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
      {
        // Guid values are compared as text, and a null Guid becomes an empty string, so null and a
        // missing value compare equal.
        string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
        string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
      
        // Always add it for a first save
        // Otherwise only if it has changed
        if (logAll || (oldValueString != newValueString))
        {
          // Only this overload passes the new Guid itself to the log item; the object overload
          // passes null there.
          AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
          auditItems.Add(auditItem);
        }
      }

    #endregion

    //do not delete/change  code above

    public TimelineSummary() { }
    #endregion
  }

}
