/*
 * Wraps one row that ties an assessment action output email to a recipient group, giving it change
 * tracking, soft or hard deletion and field-level audit logging. Instances come either from
 * CreateNew, unsaved, or from Load and the Select methods, which fetch rows through the Database
 * singleton and wrap each one. Loading clones the row as a snapshot. Save and Delete compare the
 * live row with that snapshot in PopulateAuditItems, send any entries to the audit log, and then
 * write to the database. Save then clones the row again, so the next save reports only later
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

using NodaTime;

using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public class AssessmentActionOutputEmailRecipientGroup : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		#pragma warning disable IDE0052 // Remove unread private members
		/// <summary>
		/// Live row behind every property; the getters dereference it without a null check.
		/// </summary>
		private RowClasses.AssessmentActionOutputEmailRecipientGroup_rowdata row;
		/// <summary>
		/// Baseline for IsDirty and the audit diff; it stays null until a loaded row is assigned or
		/// Save completes.
		/// </summary>
		private RowClasses.AssessmentActionOutputEmailRecipientGroup_rowdata originalRow;
		/// <summary>
		/// Cleared at the start of each PopulateAuditItems call, so each save or delete logs only
		/// its own entries.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		
		/// <summary>
		/// Private so that Row is always assigned through its setter, by CreateNew or by Load.
		/// </summary>
		private AssessmentActionOutputEmailRecipientGroup()
		{
		}

		/// <summary>
		/// Writing this flag changes only the row; a later Save stores it, and the audit diff then
		/// reports it as an isDeleted change.
		/// </summary>
		public bool IsDeleted
		{
			get => row.isDeleted;
	
			set => row.isDeleted = value;
		}
		
		public Guid RecipientGroupFk
		{
			// this is a 'many to one' (belonging to the one-to-many)
			get => row.recipientGroupFk;
			
			set => row.recipientGroupFk = value;
		}

		public static AssessmentActionOutputEmailRecipientGroup CreateNew(Guid assessmentActionOutputEmailId, Guid recipientGroupId)
		{
			// IsNew comes before Row because initializers run in order, so the setter leaves the
			// snapshot null and the first Save logs the link as created; the id is not set here.
			var aaoeRecipientGroup = new AssessmentActionOutputEmailRecipientGroup
			{
				IsNew = true,
				Row = new RowClasses.AssessmentActionOutputEmailRecipientGroup_rowdata 
				{ 
                    assessmentActionOutputEmailFk = assessmentActionOutputEmailId,
                    recipientGroupFk = recipientGroupId
				}
			};
			return aaoeRecipientGroup;
		}

		/// <summary>
		/// Looks links up by assessment action rather than by output email; includeDeleted passes
		/// through to the data layer.
		/// </summary>
		public static IList<AssessmentActionOutputEmailRecipientGroup> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
		{
			var rows = Database.Instance.AssessmentActionOutputEmailRecipientGroup.SelectByAssessmentAction(assessmentActionId, includeDeleted);
			return rows.Select(Load).ToList();
		}

		public static IList<AssessmentActionOutputEmailRecipientGroup> SelectByAssessmentActionOutputEmail(Guid assessmentActionOutputEmailId, bool includeDeleted = false)
		{
			var rows = Database.Instance.AssessmentActionOutputEmailRecipientGroup.SelectByAssessmentActionOutputEmail(assessmentActionOutputEmailId, includeDeleted);
			return rows.Select(Load).ToList();
		}

		public Guid Id
		{
			get => Row.id;
		}
		
		public LoggingType LoggingType
		{
			get { return LoggingType.AssessmentActionOutputEmailRecipientGroup; }
		}
		
		public RowClasses.AssessmentActionOutputEmailRecipientGroup_rowdata Row
		{
			get { return row; }
			// Replacing the row also replaces the baseline, so a loaded row is never dirty right
			// after assignment.
			internal set
			{
				row = value;
				
				// When a row is loaded from the database, we wish to keep a copy of the unmodified data, 
				// Such that changes are detected at the time the object is saved to the database.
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
			// Gives the version as a long derived from the row's server change date.
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}
		
		
		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// New instances count as dirty until saved; loaded ones rely on the row class's Equals
			// against the snapshot.
			get { return IsNew || !row.Equals(originalRow); }
		}
		#pragma warning restore IDE0052 // Remove unread private members

		/// <summary>
		/// Tests whether the provided ID is the empty Guid
		/// </summary>
		/// <param name="id">ID to test</param>
		/// <returns>True if undefined.</returns>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}
						
		public static AssessmentActionOutputEmailRecipientGroup Load(Guid id)
		{

			return Load(Database.Instance.AssessmentActionOutputEmailRecipientGroup.select(id));
		}
		
		public static AssessmentActionOutputEmailRecipientGroup Load(RowClasses.AssessmentActionOutputEmailRecipientGroup_rowdata row)
		{
			if(row == null)
			{
				return null;
            }
			// IsNew is false here, so the setter clones the fetched row as the baseline.
			return new AssessmentActionOutputEmailRecipientGroup { Row = row };
		}
		
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Entries are built before the database call and before the snapshot refresh, so
				// the diff sees the state from before the save.
				this.PopulateAuditItems(false);
				if(this.auditItems.Count > 0) 
				{ 
					AuditLog.LogChanges(this.auditItems);
				}
			}
			if (IsNew)
			{
				try
				{
					Database.Instance.AssessmentActionOutputEmailRecipientGroup.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
					
				// Skipped if insert throws, so the instance stays new.
				IsNew = false;
			} 
			else 
			{
				Database.Instance.AssessmentActionOutputEmailRecipientGroup.update(Row);
			}
			// Cloning again after the write makes this saved state the baseline for the next diff.
			this.originalRow = Row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			// This overload always logs the deletion.
			this.Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// Marks the row so that a soft delete is recorded as isDeleted changing, for
					// example from False to True.
					row.isDeleted = true;
				}
				this.PopulateAuditItems(hardDelete);
				if(this.auditItems.Count > 0) 
				{ 
					AuditLog.LogChanges(this.auditItems);
				}
			}
			// The row id and the hard-or-soft choice go to the data layer's delete.
			Database.Instance.AssessmentActionOutputEmailRecipientGroup.delete(Row.id, hardDelete);
		}

		private void PopulateAuditItems(bool hardDelete)
		{
			// Takes the identity from the audit context if one is set, otherwise from the current
			// claims principal.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			this.auditItems.Clear();
			// There is nothing to log without either a live row or a snapshot.
			if (this.Row == null && this.originalRow == null)
			{
				return;
			}

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);
			// Prefers the live row's id, falling back to the snapshot's.
			var objectId = this.Row?.id ?? this.originalRow.id;
			if (this.originalRow == null)
			{
				// Creation branch: every field is logged with an empty old value; the id and both
				// foreign keys go to the Guid? overload, and the flags go to the object overload.
				this.AddAuditItemIfRequired(identity, objectId, objectType, "id",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.Id,null, Row.id, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "recipientGroupFk", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.RecipientGroupFk, (Guid?) null, Row.recipientGroupFk, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentActionOutputEmailFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.AssessmentActionOutputEmailFk, (Guid?) null, Row.assessmentActionOutputEmailFk, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.ModSyncState, null, Row.modSyncState, true, auditLogActionId);

			}
			else if (this.Row == null || hardDelete)
			{
				// Removal branch, also taken for a hard delete of a loaded row: every field is
				// logged with its snapshot value and an empty new value.
				this.AddAuditItemIfRequired(identity, objectId, objectType, "id",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.Id, originalRow.id, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "recipientGroupFk", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.RecipientGroupFk, originalRow.recipientGroupFk, (Guid?) null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentActionOutputEmailFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.AssessmentActionOutputEmailFk, originalRow.assessmentActionOutputEmailFk, (Guid?) null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
			}
			else
			{
				// Update branch: logAll is false, so only fields whose text differs from the
				// snapshot produce entries, and an unchanged link logs nothing.
				this.AddAuditItemIfRequired(identity, objectId, objectType, "id",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.Id, originalRow.id, Row.id, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "recipientGroupFk", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.RecipientGroupFk, originalRow.recipientGroupFk, Row.recipientGroupFk, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentActionOutputEmailFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.AssessmentActionOutputEmailFk, originalRow.assessmentActionOutputEmailFk, Row.assessmentActionOutputEmailFk, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmailRecipientGroup.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
			}
		}
		
		
		
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
	        // Invariant culture keeps the text of each value independent of the thread culture, so
	        // equal values compare equal; null becomes an empty string and so reads the same as an
	        // empty value.
	        var oldString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
	        var newString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
	        
	        if (logAll || oldString != newString)
	        {
		        var auditLogItem =
			        new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldString, newString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
		        this.auditItems.Add(auditLogItem);
	        }
        }

		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
	        // Guid? values become their default string form, or an empty string when null; this
	        // overload also hands the new Guid itself to the log item, where the object overload
	        // passes null.
	        var oldString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
	        var newString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
	        
	        if (logAll || oldString != newString)
	        {
		        var auditLogItem =
			        new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldString, newString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
		        this.auditItems.Add(auditLogItem);
	        }
        }

	}
}
