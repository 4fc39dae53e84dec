/*
 * Wraps one stored row that links an assessment type version to an attribute set at an order
 * index, and lets it be created, loaded, saved and deleted with audit entries. The object keeps a
 * working row plus a cloned snapshot of the stored state. IsDirty compares the two, and
 * PopulateAuditItems diffs them field by field into a shared list. When logging is requested, Save
 * and Delete fill that list and hand it to AuditLog.LogChanges before calling the table. Save then
 * refreshes the snapshot, so the next diff starts from what was written.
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
	public class AttributeSetAssessmentTypeVersion : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
    private AttributeSetAssessmentTypeVersion_rowdata row;
		private AttributeSetAssessmentTypeVersion_rowdata originalRow;
    
    /// <summary>
    /// IsNew is assigned before Row, and object initializers assign in the written order. The Row
    /// setter therefore sees a new object and leaves the snapshot null, so the first audit records
    /// every field as created. Swapping the two assignments would make the first save look like an
    /// update with no changes.
    /// </summary>
    public static AttributeSetAssessmentTypeVersion CreateNew(Guid assessmentTypeVersionId, Guid attributeSetFk, int orderIndex)
    {
			var newData = new AttributeSetAssessmentTypeVersion_rowdata()
			{
				assessmentTypeVersionFk = assessmentTypeVersionId, 
				attributeSetFk = attributeSetFk, 
				orderIndex = orderIndex, 
			};

			return new AttributeSetAssessmentTypeVersion() { IsNew = true, Row = newData };
    }

		/// <summary>
		/// Each row is wrapped through Load, so every result gets its own snapshot. includeDeleted
		/// goes straight to the table query.
		/// </summary>
		public static List<AttributeSetAssessmentTypeVersion> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId, bool includeDeleted = false)
		{
			var rows = Database.Instance.AttributeSetAssessmentTypeVersion.SelectByAssessmentTypeVersion(assessmentTypeVersionId, includeDeleted);

			return rows.Select(Load).ToList();
		}

     
		public static List<AttributeSetAssessmentTypeVersion> SelectByAttributeSet(Guid attributeSetId, bool includeDeleted = false)
		{
			var rows = Database.Instance.AttributeSetAssessmentTypeVersion.SelectByAttributeSet(attributeSetId, includeDeleted);

			return rows.Select(Load).ToList();
		}
						
		public Guid Id { get { return Row.id; } }

		public LoggingType LoggingType { get { return LoggingType.AttributeSetAssessmentTypeVersion; } }

    /// <summary>
    /// A non-null row on an existing object is cloned into originalRow. A new object or a null row
    /// clears the snapshot, which later steers PopulateAuditItems into its creation or removal
    /// branch.
    /// </summary>
    public AttributeSetAssessmentTypeVersion_rowdata Row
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
    /// The version token is the row's server change date expressed as ticks since the Unix epoch,
    /// so it moves whenever that stored date moves.
    /// </summary>
    public long Version => Row.serverChangeDate.ToUnixTimeTicks();
    
    public bool IsNew { get; protected set; }

    /// <summary>
    /// A new object always counts as dirty. Otherwise the working row is compared with its snapshot
    /// through the row type's Equals.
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
    
    public static AttributeSetAssessmentTypeVersion Load(Guid id) => Load(Database.Instance.AttributeSetAssessmentTypeVersion.select(id));

    /// <summary>
    /// A null row passes through as null, so Load(Guid) returns null whenever the table select
    /// does. IsNew stays false here, so the Row setter takes a snapshot.
    /// </summary>
    public static AttributeSetAssessmentTypeVersion Load(AttributeSetAssessmentTypeVersion_rowdata row)
    {
      if (row == null)
      {
        return null;
      }

      return new AttributeSetAssessmentTypeVersion() { Row = row };
    }
    
    /// <summary>
    /// Audit items are built before the write because the diff needs the old snapshot, which is
    /// replaced at the end. Passing false skips auditing but still writes.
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
			    Database.Instance.AttributeSetAssessmentTypeVersion.insert(this.Row);
		    }
		    catch (Exception ex)
		    {

			    throw;
		    }
		    
				// This is reached only after insert returns, because the catch rethrows. A failed
				// insert leaves the object new, so a retry inserts again rather than updating.
				IsNew = false;
			}
      else
	      Database.Instance.AttributeSetAssessmentTypeVersion.update(this.Row);
		    
      // Refreshing the snapshot makes IsDirty false and limits the next audit to changes made
      // after this save.
      this.originalRow = row.Clone(false);
}

		public void Delete(bool hardDelete) => Delete(hardDelete, logChanges: true);
		
		/// <summary>
		/// With logging on and a soft delete, isDeleted is set on the working row first, so the
		/// diff records that flag going from False to True. A hard delete logs every original value
		/// with an empty new value. The table delete gets the same hardDelete flag in both cases.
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

			Database.Instance.AttributeSetAssessmentTypeVersion.delete(Row.id, hardDelete);
		}

		/// <summary>
		/// PopulateAuditItems clears this list on each call, so it holds only the entries from the
		/// latest call.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		private void PopulateAuditItems(bool hardDelete)
    {
      // The user comes from the ambient audit context when one is set, otherwise from the current
      // claims principal.
      var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

      auditItems.Clear();

      // With neither a row nor a snapshot there is nothing to compare, so the list stays empty and
      // the callers log nothing.
      if (Row == null && this.originalRow == null)
        return;

      var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
      var objectType = AuditLog.GetLoggingType(this.LoggingType);
      var objectId = Row != null ? Row.id : originalRow.id;

      // A null snapshot means the row was never loaded or saved. Every field is logged with an
      // empty old value, and logAll forces an entry even for defaults. Guid fields bind to the
      // Guid? overload, while orderIndex and isDeleted take the object overload.
      if (this.originalRow == null)
      {
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.AttributeSetAssessmentTypeVersion.Id, oldValue: null, newValue: Row.id, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeSetFk), AuditLogControlIds.AttributeSetAssessmentTypeVersion.AttributeSetFk, oldValue: null, newValue: Row.attributeSetFk, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.assessmentTypeVersionFk), AuditLogControlIds.AttributeSetAssessmentTypeVersion.AssessmentTypeVersionFk, oldValue: null, newValue: Row.assessmentTypeVersionFk, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.orderIndex), AuditLogControlIds.AttributeSetAssessmentTypeVersion.OrderIndex, oldValue: null, newValue: Row.orderIndex, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.AttributeSetAssessmentTypeVersion.ModSyncState, oldValue: null, newValue: Row.modSyncState, logAll: true, auditLogActionId: auditLogActionId);
        AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.AttributeSetAssessmentTypeVersion.IsDeleted, oldValue: null, newValue: Row.isDeleted, logAll: true, auditLogActionId: auditLogActionId);
        
				return;
      }
      
	    // hard delete
			if (Row == null || hardDelete)
      {
				// This branch also runs when the working row is null; each original field is
				// logged against an empty new value.
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.id), AuditLogControlIds.AttributeSetAssessmentTypeVersion.Id, oldValue: originalRow.id, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.attributeSetFk), AuditLogControlIds.AttributeSetAssessmentTypeVersion.AttributeSetFk, oldValue: originalRow.attributeSetFk, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.assessmentTypeVersionFk), AuditLogControlIds.AttributeSetAssessmentTypeVersion.AssessmentTypeVersionFk, oldValue: originalRow.assessmentTypeVersionFk, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.orderIndex), AuditLogControlIds.AttributeSetAssessmentTypeVersion.OrderIndex, oldValue: originalRow.orderIndex, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.modSyncState), AuditLogControlIds.AttributeSetAssessmentTypeVersion.ModSyncState, oldValue: originalRow.modSyncState, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(originalRow.isDeleted), AuditLogControlIds.AttributeSetAssessmentTypeVersion.IsDeleted, oldValue: originalRow.isDeleted, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
       
				return;
      }

      // For an ordinary update logAll is false, so only fields whose text differs are logged. For
      // example, orderIndex moving from 3 to 5 compares "3" with "5" and adds one entry, while
      // unchanged fields add none.
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.AttributeSetAssessmentTypeVersion.Id, oldValue: originalRow.id, newValue: Row.id, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeSetFk), AuditLogControlIds.AttributeSetAssessmentTypeVersion.AttributeSetFk, oldValue: originalRow.attributeSetFk, newValue: Row.attributeSetFk, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.assessmentTypeVersionFk), AuditLogControlIds.AttributeSetAssessmentTypeVersion.AssessmentTypeVersionFk, oldValue: originalRow.assessmentTypeVersionFk, newValue: Row.assessmentTypeVersionFk, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.orderIndex), AuditLogControlIds.AttributeSetAssessmentTypeVersion.OrderIndex, oldValue: originalRow.orderIndex, newValue: Row.orderIndex, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.AttributeSetAssessmentTypeVersion.ModSyncState, oldValue: originalRow.modSyncState, newValue: Row.modSyncState, logAll: false, auditLogActionId: auditLogActionId);
      AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.AttributeSetAssessmentTypeVersion.IsDeleted, oldValue: originalRow.isDeleted, newValue: Row.isDeleted, logAll: false, auditLogActionId: auditLogActionId);
     }
    
    /// <summary>
    /// Values are compared as invariant-culture strings, with null becoming an empty string. A bool
    /// therefore logs as "True" or "False".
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
    /// Guids are formatted with Guid.ToString. Unlike the object overload, this one also passes the
    /// new value itself to LogItems.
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
