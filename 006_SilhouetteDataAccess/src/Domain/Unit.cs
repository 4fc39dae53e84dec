using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Globalization;
using NodaTime;
using Silhouette.Shared;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;

namespace Silhouette.DataAccess.Domain
{
  using Silhouette.DataAccess.Framework;

  // Domain class
  // Database table: Unit
  public class Unit: IDomainObject, ISoftDeletableDomainObject, IVersioned
  {
    #region Properties
    /// <summary>
    /// Name and Address are read-only here; only ShowOrders can be changed through a property.
    /// </summary>
    public string Name => Row.name;

    public string Address => Row.address;

    public bool ShowOrders { get => Row.showOrders; set => Row.showOrders = value; }
    #endregion

    #region Methods

    private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

    private Unit()
    {
    }

    /// <summary>
    /// Uses the ambient claims principal, so it must run where ClaimsPrincipal.Current carries the
    /// signed-in user.
    /// </summary>
    public static List<Unit_rowdata> SelectAllClinicallyVisibleToCurrentUser()
    {
      return SelectAllClinicallyVisibleToUser(ClaimsPrincipal.Current.GetUserInfo());
    }

    public static List<Unit_rowdata> SelectAllClinicallyVisibleToUser(SilhouetteUserInfo user)
    {
      if (user == null)
        throw new ArgumentNullException("user");

      // System clients see every unit, including all rows returned by the unfiltered select.
      if (user.IsSystemClient)
        return Unit.Select();

      // StaffUserId is read with Value, so a clinical user must carry a staff id or this throws.
      if (user.IsClinicalUser)
        return Database.Instance.Unit.SelectVisibleToClinicalUser(user.StaffUserId.Value);

      // A user who is neither a system client nor a clinical user sees no units at all; an empty
      // list is returned, not null.
      return new List<Unit_rowdata>();
    }

    public static List<Unit_rowdata> SelectByAccessGroup(Guid accessGroupId)
    {
      return Database.Instance.Unit.SelectAllVisibleToAccessGroup(accessGroupId);
    }

    public static List<Unit_rowdata> SelectByClinicalExport(Guid clinicalExportId)
    {
      return Database.Instance.Unit.SelectAllRelatedToClinicalExport(clinicalExportId);
    }

    public static List<Unit_rowdata> SelectByDataArchive(Guid dataArchiveId)
    {
      return Database.Instance.Unit.SelectAllRelatedToDataArchive(dataArchiveId);
    }

    /// <summary>
    /// Unlike the other selectors this returns a domain object straight from the table layer.
    /// </summary>
    public static Unit SelectByName(string unitName)
    {
      return Database.Instance.Unit.SelectByName(unitName);
    }

    /// <summary>
    /// Soft-deleted units are skipped unless includeDeleted is true.
    /// </summary>
    public static Unit Load(Guid id, bool includeDeleted = false)
    {
      return Load(Database.Instance.Unit.select(id, includeDeleted));
    }
    #endregion

    public static List<Unit_rowdata> Select()
    {
      return Database.Instance.Unit.select();
    }

    public static int Count()
    {
      return Database.Instance.Unit.Count;
    }

    public static Unit CreateNew(string name, bool showOrders = true)
    {
      var dataObject = new Unit();

      // set default values for fields
      Unit_rowdata row = new Unit_rowdata();

      // IsNew is set before the row so the setter leaves originalRow null and the first save logs
      // every column.
      dataObject.IsNew = true;
      dataObject.Row = row;
      // Fields are set after assignment; this is fine because a new object takes no snapshot.
      dataObject.Row.name = name;
      dataObject.Row.showOrders = showOrders;

      return dataObject;
    }

    #region Base Framework Code !DO NOT MODIFY!

    //do not delete/change following code

    public static void Delete(Guid unitId)
    {
      // An unknown or already removed id is ignored without error.
      Unit unit = Load(unitId);
      if (unit != null)
        unit.Delete();
    }

    public void Delete()
    {
      // Removing the access group links and the unit share one transaction, so a failure leaves
      // links and unit together.
      using (DatabaseTransaction scope = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted))
      {
        IReadOnlyList<AccessGroupUnit> accessGroupUnits = AccessGroupUnit.SelectByUnit(this.Id);

        foreach (AccessGroupUnit agu in accessGroupUnits)
        {
          // Links are soft-deleted first so that no active access group keeps pointing at a
          // deleted unit.
          agu.Delete(false);
        }

        // The unit itself is soft-deleted; without Commit the scope disposal is expected to undo
        // both steps.
        this.Delete(false);

        scope.Commit();
      }
    }


    /// <summary>
    /// Return all units for an assessmentAction
    /// </summary>
    public static IList<Unit> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
    {
      // Rows go through Load, so each result carries a snapshot for later audited saves.
      return Database.Instance.Unit.SelectForAssessmentAction(assessmentActionId, includeDeleted).Select(Load).ToList();
    }

    #region Instance methods

    // instance data
    private Unit_rowdata originalRow = null;
    private Unit_rowdata row = null;

    // generated code
    public Guid Id => Row.id;
    public LoggingType LoggingType => LoggingType.Unit;
    public Unit_rowdata Row
    {
      get
      {
        return row;
      }
      internal set
      {
        row = value;
        // A loaded row is snapshotted for diffing; a new or null row clears the baseline.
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

    public long Version => Row.serverChangeDate.ToUnixTimeTicks();
    public bool IsNew { get; protected set; }

    public bool IsDirty
    {
      get
      {
        bool result = IsNew;
        if (!result)
        {
          // Relies on the row type's Equals against the snapshot taken at load or last save.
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

    public static Unit Load(Guid id)
    {
      return Load(Database.Instance.Unit.select(id));
    }

    #endregion

    #region Factory method


    // loads object from existing row
    public static Unit Load(Unit_rowdata row)
    {
      if (row == null)
        return null;

      var dataObject = new Unit();
      dataObject.Row = row;

      return dataObject;
    }
    #endregion

    #region Save & Delete

    public void Save(bool logChanges)
    {
      //audit
      if (logChanges) {
        // Audit entries are written before the database write, so a failing insert or update still
        // leaves them logged.
        PopulateAuditItems(false);
        if (auditItems.Count > 0) {
          AuditLog.LogChanges(auditItems);
        }
      }

      if (IsNew)
      {
        try
        {
          Database.Instance.Unit.insert(Row);
        }
        catch (Exception)
        {
          // On failure IsNew stays true, so a later Save still inserts.
          throw;
        }
        IsNew = false;
      }
      else
      {
        Database.Instance.Unit.update(Row);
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
          // Setting the flag in memory is what lets the audit record isDeleted going from false to
          // true for a soft delete.
          row.isDeleted = true;
        }

        // A hard delete logs all original values with empty new values instead of a diff.
        PopulateAuditItems(hardDelete);
        if (auditItems.Count > 0) {
          AuditLog.LogChanges(auditItems);
        }
      }

      // Only the id is passed, so other unsaved changes to the row are not written.
      Database.Instance.Unit.delete(Row.id, hardDelete);
    }
    #endregion

    #region Audit Log

    private void PopulateAuditItems(bool hardDelete)
    {
      AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
      auditItems.Clear();

      if ((this.Row == null) && (this.originalRow == null))
        return; // Shunderstood... nothing to log!

      Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

      string LogType = AuditLog.GetLoggingType(this.LoggingType);
      // Falls back to the snapshot id when no current row exists.
      Guid auditTrackingId = this.Row != null ? this.Row.id : this.originalRow.id;
      
      if (this.originalRow == null)
      {
        // existing record saved for the first time
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.id, AuditLogControlIds.Unit.Id, null, this.Row.id, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.name, AuditLogControlIds.Unit.Name, null, this.Row.name, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.modSyncState, AuditLogControlIds.Unit.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.isDeleted, AuditLogControlIds.Unit.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
  
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.address, AuditLogControlIds.Unit.Address, null, this.Row.address, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.showOrders, AuditLogControlIds.Unit.ShowOrders, null, this.Row.showOrders, true, auditLogActionId);
        return;
      }

      // The non-short-circuit or still evaluates both sides; each side is a plain read with no
      // side effects.
      if (((this.Row == null) | hardDelete))
      {
        // when a record with actual data is replaced by a null record, then we log all columns original val to null
        // and new val is null, then hardicode all the fields code
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.id, AuditLogControlIds.Unit.Id, this.originalRow.id, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.name, AuditLogControlIds.Unit.Name, this.originalRow.name, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.modSyncState, AuditLogControlIds.Unit.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.isDeleted, AuditLogControlIds.Unit.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
  
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.address, AuditLogControlIds.Unit.Address, this.originalRow.address, null, true, auditLogActionId);
        AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.showOrders, AuditLogControlIds.Unit.ShowOrders, this.originalRow.showOrders, null, true, auditLogActionId);
      }
      else
      {
      // default lof all fields code
      AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.id, AuditLogControlIds.Unit.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.name, AuditLogControlIds.Unit.Name, this.originalRow.name, this.Row.name, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.modSyncState, AuditLogControlIds.Unit.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.isDeleted, AuditLogControlIds.Unit.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);

      AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.address, AuditLogControlIds.Unit.Address, this.originalRow.address, this.Row.address, false, auditLogActionId);
      AddAuditItemIfRequired(user, auditTrackingId, LogType, Unit_rowdata.Columns.showOrders, AuditLogControlIds.Unit.ShowOrders, this.originalRow.showOrders, this.Row.showOrders, false, auditLogActionId);
      }

    }

    /*
       ObjectId  Description
      ------------ ------------------------------------------------
      Unit id (record) saved for first time
         column id: lof all (first save)
         column name: lof all (first save)
         column serverChangeDate: no lof (handled by sync)
         column modSyncState: lof all (first save)
         column isDeleted: lof all (first save)

         column address: lof all (first save)
         column showOrders: lof all (first save)

      Unit id (record) fully replaced by new data
         column id: Log all vlaues original data
         column name: Log all vlaues original data
         column serverChangeDate: no lof (handled by sync)
         column modSyncState: Log all vlaues original data
         column isDeleted: Log all vlaues original data

         column address: Log all vlaues original data
         column showOrders: Log all vlaues original data

      Unit id (record) partially updated
         column  idlof changed values
         column  namelof changed values
         column  serverChangeDateno lof (handled by sync)
        column  modSyncStatelof changed values
         column  isDeletedlof changed values

         column  addresslof changed values
         column  showOrderslof changed values
      */

      private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
      {
        // Invariant culture keeps values such as showOrders in the same text form on every server,
        // so only real changes are logged.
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
        // Null Guids become empty strings, so a missing value and a null compare equal.
        string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
        string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
      
        // Always add it for a first save
        // Otherwise only if it has changed
        if (logAll || (oldValueString != newValueString))
        {
          AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
          auditItems.Add(auditItem);
        }
      }

    #endregion

    //do not delete/change  code above
  }
  #endregion
}
