/*
 * Wraps one stored row holding a validation expression, an error message, an evaluation order, an
 * optional display attribute type and the owning attribute set, and lets it be created, loaded,
 * saved and deleted with audit entries. The public properties edit a working row, and a cloned
 * snapshot of the stored state sits beside it. IsDirty compares the two, and PopulateAuditItems
 * diffs them into a shared list of audit items. When logging is requested, Save and Delete pass
 * that list to AuditLog.LogChanges before the table call. Save then re-snapshots the row, so later
 * diffs only cover newer edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;
using System.Security.Claims;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public class AttributeSetValidation : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
    private AttributeSetValidation_rowdata row;
		private AttributeSetValidation_rowdata originalRow;
    
    /// <summary>
    /// The properties read and write the working row directly, so every assignment is seen by
    /// IsDirty and by the next audit diff without extra bookkeeping.
    /// </summary>
    public string ValidationExpression
    {
      get => Row.validationExpression;
      set => Row.validationExpression = value;
    }
        
    public string ValidationErrorMessage
    {
      get => Row.validationErrorMessage;
      set => Row.validationErrorMessage = value;
    }
        
    public int EvaluationOrder
    {
      get => Row.evaluationOrder;
      set => Row.evaluationOrder = value;
    }
        
    /// <summary>
    /// Because this is nullable, a missing display attribute type reaches the audit as an empty
    /// string through the Guid? overload.
    /// </summary>
    public Guid? DisplayAttributeTypeId
    {
      get => Row.displayAttributeTypeFk;
      set => Row.displayAttributeTypeFk = value;
    }          
            
    /// <summary>
    /// Being a plain Guid, this field also binds to the Guid? overload, where an unchanged value
    /// compares equal as text and is skipped in updates.
    /// </summary>
    public Guid AttributeSetFk
    {
      get => Row.attributeSetFk;
      set => Row.attributeSetFk = value;
    }
    
    /// <summary>
    /// The object starts from a default row. IsNew is set before Row in the initializer, so the
    /// snapshot stays null and the first save audits every field as created. Nothing here assigns
    /// the id.
    /// </summary>
    public static AttributeSetValidation CreateNew()
    {
      return new AttributeSetValidation() { IsNew = true, Row = new AttributeSetValidation_rowdata() };
    }

    /// <summary>
    /// The rows are wrapped through Load, and the result is returned as an array behind
    /// IReadOnlyList.
    /// </summary>
    public static IReadOnlyList<AttributeSetValidation> SelectByAttributeSet(Guid attributeSetId)
    {
	    var rows = Database.Instance.AttributeSetValidation.SelectByAttributeSet(attributeSetId);

	    return rows.Select(Load).ToArray();
    }

		/// <summary>
		/// Unlike the other lookups, this returns the table's raw row objects, so callers get no
		/// snapshot, dirty tracking or auditing with them.
		/// </summary>
		public static List<AttributeSetValidation_rowdata> Select()
		{
			var rows = Database.Instance.AttributeSetValidation.select();

			return rows;
		}
		
		/// <summary>
		/// includeDeleted is passed to the table query, and each row is wrapped so it carries its
		/// own snapshot.
		/// </summary>
		public static IReadOnlyList<AttributeSetValidation> Select(bool includeDeleted)
    {
      var rows = Database.Instance.AttributeSetValidation.select(includeDeleted);
			
      return rows.Select(Load).ToArray();
    }

    public Guid Id { get { return Row.id; } }

		public LoggingType LoggingType { get { return LoggingType.AttributeSetValidation; } }

    /// <summary>
    /// A non-null row on an existing object is cloned into originalRow. A new object or a null row
    /// leaves the snapshot null, which decides which audit branch runs later.
    /// </summary>
    public AttributeSetValidation_rowdata Row
    {
      get => row;
      internal set
      {
        row = value;
        if (value != null && IsNew == false)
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
    /// The version is the Unix-epoch tick count of the row's server change date, so it follows that
    /// stored date.
    /// </summary>
    public long Version => Row.serverChangeDate.ToUnixTimeTicks();
    
    public bool IsNew { get; protected set; }

    /// <summary>
    /// New objects are always dirty. Loaded ones are dirty when the row type's Equals reports a
    /// difference from the snapshot.
    /// </summary>
    public bool IsDirty
    {
	    get
	    {
		    var isDirty = IsNew; 
		    if (!isDirty)
		    {
			    isDirty = !this.row.Equals(this.originalRow); 
		    }
		    return isDirty;
	    }
    }

    public static bool IsUndefinedId(Guid id)
    {
	    return id.Equals(Guid.Empty);
    }
    
    public static AttributeSetValidation Load(Guid id) => Load(Database.Instance.AttributeSetValidation.select(id));

    /// <summary>
    /// A null row gives null, so Load(Guid) returns null when the table select returns null. IsNew
    /// keeps its default of false, so the setter takes a snapshot.
    /// </summary>
    public static AttributeSetValidation Load(AttributeSetValidation_rowdata row)
    {
      if (row == null)
      {
        return null;
      }

      return new AttributeSetValidation() { Row = row };
    }
    
    /// <summary>
    /// The audit diff runs first because it reads the old snapshot, which is replaced at the end of
    /// the method. With logChanges false the row is still written.
    /// </summary>
    public void Save(bool logChanges)
    {
			if (logChanges)
			{
				PopulateAuditItems(hardDelete: false);

				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}

			if (IsNew)
	    {
		    try
		    {
			    Database.Instance.AttributeSetValidation.insert(this.Row);
		    }
		    catch (Exception ex)
		    {

			    throw;
		    }
		    
				// The catch rethrows, so this runs only after a successful insert. A failed insert
				// keeps the object new for a retry.
				IsNew = false;
			}
      else
	      Database.Instance.AttributeSetValidation.update(this.Row);
		    
      // The new snapshot makes IsDirty false, and the next audit compares against what was just
      // written.
      this.originalRow = row.Clone(false);
}

		public void Delete(bool hardDelete) => Delete(hardDelete, logChanges: true);
		
		/// <summary>
		/// For a logged soft delete, isDeleted is set first so the diff shows it changing, for
		/// example False to True. For a hard delete every original field is logged with an empty
		/// new value. The table delete receives hardDelete unchanged.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
					row.isDeleted = true;

				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}

			Database.Instance.AttributeSetValidation.delete(Row.id, hardDelete);
		}

		/// <summary>
		/// PopulateAuditItems clears and refills this list, so it only ever holds the most recent
		/// call's entries.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		private void PopulateAuditItems(bool hardDelete)
    {
      // The user is taken from the current audit context if present, otherwise from the current
      // claims principal.
      var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

      auditItems.Clear();

      // Without a row or a snapshot there is nothing to diff, so no items are produced and nothing
      // is logged.
      if (Row == null && this.originalRow == null)
        return;

      var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
      var objectType = AuditLog.GetLoggingType(this.LoggingType);
      var objectId = Row != null ? Row.id : originalRow.id;

      // Without a snapshot, every field is logged as created with an empty old value, and logAll
      // keeps even empty or default values. For example, a null validationErrorMessage still
      // yields an entry with an empty new value.
      if (this.originalRow == null)
      {
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.AttributeSetValidation.Id, oldValue: null, newValue: Row.id, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeSetFk), AuditLogControlIds.AttributeSetValidation.AttributeSetFk, oldValue: null, newValue: Row.attributeSetFk, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.validationExpression), AuditLogControlIds.AttributeSetValidation.ValidationExpression, oldValue: null, newValue: Row.validationExpression, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.validationErrorMessage), AuditLogControlIds.AttributeSetValidation.ValidationErrorMessage, oldValue: null, newValue: Row.validationErrorMessage, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.displayAttributeTypeFk), AuditLogControlIds.AttributeSetValidation.DisplayAttributeTypeFk, oldValue: null, newValue: Row.displayAttributeTypeFk, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.evaluationOrder), AuditLogControlIds.AttributeSetValidation.EvaluationOrder, oldValue: null, newValue: Row.evaluationOrder, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.AttributeSetValidation.ModSyncState, oldValue: null, newValue: Row.modSyncState, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.AttributeSetValidation.IsDeleted, oldValue: null, newValue: Row.isDeleted, logAll: true, auditLogActionId: auditLogActionId);
        
				return;
      }
      
	    // hard delete
			if (Row == null || hardDelete)
      {
				// This runs for a hard delete or when the working row is null. Each original value
				// is logged with an empty new value.
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.id), AuditLogControlIds.AttributeSetValidation.Id, oldValue: originalRow.id, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.attributeSetFk), AuditLogControlIds.AttributeSetValidation.AttributeSetFk, oldValue: originalRow.attributeSetFk, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.validationExpression), AuditLogControlIds.AttributeSetValidation.ValidationExpression, oldValue: originalRow.validationExpression, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.validationErrorMessage), AuditLogControlIds.AttributeSetValidation.ValidationErrorMessage, oldValue: originalRow.validationErrorMessage, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.displayAttributeTypeFk), AuditLogControlIds.AttributeSetValidation.DisplayAttributeTypeFk, oldValue: originalRow.displayAttributeTypeFk, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.evaluationOrder), AuditLogControlIds.AttributeSetValidation.EvaluationOrder, oldValue: originalRow.evaluationOrder, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.modSyncState), AuditLogControlIds.AttributeSetValidation.ModSyncState, oldValue: originalRow.modSyncState, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.isDeleted), AuditLogControlIds.AttributeSetValidation.IsDeleted, oldValue: originalRow.isDeleted, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
       
				return;
      }

      // On an ordinary update only changed text is logged. For example, evaluationOrder going from
      // 1 to 2 compares "1" with "2" and adds one entry, while an unchanged validationExpression
      // adds none.
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.AttributeSetValidation.Id, oldValue: originalRow.id, newValue: Row.id, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeSetFk), AuditLogControlIds.AttributeSetValidation.AttributeSetFk, oldValue: originalRow.attributeSetFk, newValue: Row.attributeSetFk, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.validationExpression), AuditLogControlIds.AttributeSetValidation.ValidationExpression, oldValue: originalRow.validationExpression, newValue: Row.validationExpression, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.validationErrorMessage), AuditLogControlIds.AttributeSetValidation.ValidationErrorMessage, oldValue: originalRow.validationErrorMessage, newValue: Row.validationErrorMessage, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.displayAttributeTypeFk), AuditLogControlIds.AttributeSetValidation.DisplayAttributeTypeFk, oldValue: originalRow.displayAttributeTypeFk, newValue: Row.displayAttributeTypeFk, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.evaluationOrder), AuditLogControlIds.AttributeSetValidation.EvaluationOrder, oldValue: originalRow.evaluationOrder, newValue: Row.evaluationOrder, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.AttributeSetValidation.ModSyncState, oldValue: originalRow.modSyncState, newValue: Row.modSyncState, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.AttributeSetValidation.IsDeleted, oldValue: originalRow.isDeleted, newValue: Row.isDeleted, logAll: false, auditLogActionId: auditLogActionId);
     }
    
    /// <summary>
    /// Both values become invariant-culture strings, and null becomes empty, so a null and an empty
    /// validation message compare equal and produce no update entry.
    /// </summary>
    private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
    {
      var oldString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
      var newString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

      if (logAll || oldString != newString)
      {
        var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldString, newString, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
      
        auditItems.Add(item);
      }
    }
    
    /// <summary>
    /// Guids are compared through their ToString text. This overload also passes the new Guid value
    /// to LogItems, which the object overload does not.
    /// </summary>
    private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
    {
      var oldString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
      var newString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

      if (logAll || oldString != newString)
      {
        var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldString, newString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId: auditLogActionId);
      
        auditItems.Add(item);
      }
    }  
  }
}
