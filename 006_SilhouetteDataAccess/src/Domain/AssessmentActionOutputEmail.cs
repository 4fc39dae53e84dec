/*
 * Wraps one stored row of assessment-action email output settings as a domain object with change
 * tracking, soft or hard deletion and field-level audit logging. The static Load and Select
 * methods fetch rows through the Database singleton and wrap each one, while CreateNew builds an
 * unsaved instance instead. The Row setter keeps a cloned snapshot of loaded data. Save and Delete
 * have PopulateAuditItems compare the live row with that snapshot to build audit entries before
 * the database is written. Save then refreshes the snapshot, so the next save reports only later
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
	public class AssessmentActionOutputEmail : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		#pragma warning disable IDE0052 // Remove unread private members
		/// <summary>
		/// Live row that every property reads and writes; the getters dereference it directly, so
		/// it must be assigned through Row before use.
		/// </summary>
		private RowClasses.AssessmentActionOutputEmail_rowdata row;
		/// <summary>
		/// Snapshot of the row as last loaded or saved; it is null for an unsaved instance, which
		/// makes PopulateAuditItems treat every field as newly created.
		/// </summary>
		private RowClasses.AssessmentActionOutputEmail_rowdata originalRow;
		/// <summary>
		/// Reused buffer of audit entries; PopulateAuditItems clears it on each call, so entries
		/// from an earlier save are not logged twice.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		
		/// <summary>
		/// Private so that instances come only from CreateNew or Load, both of which assign Row and
		/// so set up the snapshot.
		/// </summary>
		private AssessmentActionOutputEmail()
		{
		}

		/// <summary>
		/// A null template key in the row reads as Guid.Empty, which IsUndefinedId recognises; the
		/// setter stores the value as given, so assigning Guid.Empty writes an empty Guid rather
		/// than null.
		/// </summary>
		public Guid EmailTemplateId
		{
			// this is a 'many to one' (belonging to the one-to-many)
			get => row.emailTemplateFileFk ?? Guid.Empty;
			
			set => row.emailTemplateFileFk = value;
		}

		public bool? AttachReport
		{
			get => row.attachReport;

			set => row.attachReport = value;
		}
		
		public Guid AssessmentActionFk
		{
			// this is a 'many to one' (belonging to the one-to-many)
			get => row.assessmentActionFk;
			
			set => row.assessmentActionFk = value;
		}

		
		/// <summary>
		/// Returns null when the select yields no row, because Load(row) maps a null row to null;
		/// includeDeleted is passed straight to the data layer.
		/// </summary>
		public static AssessmentActionOutputEmail Load(Guid id, bool includeDeleted)
		{
			var row = Database.Instance.AssessmentActionOutputEmail.select(id, includeDeleted);
			return Load(row);
		}
		
		public static IList<AssessmentActionOutputEmail> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
		{
			var rows = Database.Instance.AssessmentActionOutputEmail.SelectByAssessmentAction(assessmentActionId, includeDeleted);
			return rows.Select(Load).ToList();
		}

		/// <summary>
		/// offset and fetch pass through to the data layer for paging; each returned row is wrapped
		/// by Load(row) and so gets its own snapshot.
		/// </summary>
		public static IList<AssessmentActionOutputEmail> SelectByAssessmentType(Guid assessmentTypeId, int offset, int fetch, bool includeDeleted = false)
		{
			var rows = Database.Instance.AssessmentActionOutputEmail.SelectByAssessmentType(assessmentTypeId, offset, fetch, includeDeleted);
			return rows.Select(Load).ToList();
		}

		public static IList<AssessmentActionOutputEmail> SelectByRecipientGroup(Guid recipientGroupId, bool includeDeleted = false)
		{
			var rows = Database.Instance.AssessmentActionOutputEmail.SelectByRecipientGroup(recipientGroupId, includeDeleted);
			return rows.Select(Load).ToList();
		}

		public static AssessmentActionOutputEmail CreateNew(bool attachReport, Guid? emailTemplateId, Guid assessmentActionId)
		{
			// IsNew is assigned before Row, and initializers run in written order, so the Row
			// setter sees a new instance and leaves the snapshot null. Swapping the two would
			// clone the fresh row as if it had been loaded, and the first save would log only
			// differences instead of a full creation record.
			var aaoe = new AssessmentActionOutputEmail
			{
				IsNew = true,
				Row = new RowClasses.AssessmentActionOutputEmail_rowdata 
				{ 
					attachReport = attachReport,
					emailTemplateFileFk = emailTemplateId,
					assessmentActionFk = assessmentActionId
				}
			};
			return aaoe;
		}
		
		public Guid Id
		{
			get => Row.id;
		}
		
		public LoggingType LoggingType
		{
			get { return LoggingType.AssessmentActionOutputEmail; }
		}
		
		public RowClasses.AssessmentActionOutputEmail_rowdata Row
		{
			get { return row; }
			// Setting Row replaces the snapshot too, so edits made to the previous row are no
			// longer visible to IsDirty or the audit diff.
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
			// Exposes the row's server change date as a tick count, so callers can compare
			// versions as plain longs.
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// For a loaded instance this compares the live row with the snapshot, so it depends on
			// the row class's Equals; a new instance stays dirty until Save clears IsNew.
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
						
		public static AssessmentActionOutputEmail Load(Guid id)
		{

			return Load(Database.Instance.AssessmentActionOutputEmail.select(id));
		}
		
		public static AssessmentActionOutputEmail Load(RowClasses.AssessmentActionOutputEmail_rowdata row)
		{
			if(row == null)
			{
				return null;
            }
			// Load leaves IsNew false, so the Row setter clones the row as the baseline for later
			// change detection.
			return new AssessmentActionOutputEmail { Row = row };
		}
		
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Audit entries are built here, before the database write and before the snapshot
				// is refreshed at the end, because the diff needs the old snapshot; for a new
				// instance the snapshot is null and every field is logged.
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
					Database.Instance.AssessmentActionOutputEmail.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
					
				// Reached only when insert returns normally, so a failed insert leaves the
				// instance new and a retried Save inserts again.
				IsNew = false;
			} 
			else 
			{
				Database.Instance.AssessmentActionOutputEmail.update(Row);
			}
			// A fresh snapshot makes the saved state the new baseline: IsDirty turns false, and a
			// later Save logs only fields changed after this point.
			this.originalRow = Row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			this.Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				// Flagging the in-memory row before the diff makes a soft delete show up in the
				// update branch of PopulateAuditItems as an isDeleted change, for example from
				// False to True.
				if (!hardDelete)
				{
					row.isDeleted = true;
				}
				// With hardDelete true and a snapshot present, PopulateAuditItems takes the
				// removal branch and logs every field with an empty new value.
				this.PopulateAuditItems(hardDelete);
				if(this.auditItems.Count > 0) 
				{ 
					AuditLog.LogChanges(this.auditItems);
				}
			}
			Database.Instance.AssessmentActionOutputEmail.delete(Row.id, hardDelete);
		}
		
		private void PopulateAuditItems(bool hardDelete)
		{
			// The audit context's user wins; the current claims principal is consulted only when
			// no context user is set.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			this.auditItems.Clear();
			if (this.Row == null && this.originalRow == null)
			{
				return;
			}

			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(LoggingType);
			// The id comes from the live row, falling back to the snapshot when Row is null.
			var objectId = this.Row?.id ?? this.originalRow.id;
			// Three cases: no snapshot means creation, so every field is logged from empty; no row
			// or a hard delete means removal, so every field is logged to empty; otherwise only
			// fields whose text changed are logged.
			if (this.originalRow == null)
			{
				// A bare null beside a Guid picks the Guid? overload, while bool and other values
				// go to the object overload, so the overload decides how each value becomes text.
				this.AddAuditItemIfRequired(identity, objectId, objectType, "id",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.Id, null, Row.id, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentActionFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.AssessmentActionFk, null, Row.assessmentActionFk, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "attachReport", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.AttachReport, null, Row.attachReport, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "emailTemplateFileFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.EmailTemplateFileFk, (Guid?) null, Row.emailTemplateFileFk, true, auditLogActionId);
			}
			else if (this.Row == null || hardDelete)
			{
				this.AddAuditItemIfRequired(identity, objectId, objectType, "id",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.Id, originalRow.id, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentActionFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.AssessmentActionFk, originalRow.assessmentActionFk, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "attachReport", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.AttachReport, originalRow.attachReport, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "emailTemplateFileFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.EmailTemplateFileFk, originalRow.emailTemplateFileFk, null, true, auditLogActionId);
			}
			else
			{
				this.AddAuditItemIfRequired(identity, objectId, objectType, "id",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.Id, originalRow.id, Row.id, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentActionFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.AssessmentActionFk, originalRow.assessmentActionFk, Row.assessmentActionFk, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "attachReport", Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.AttachReport, originalRow.attachReport, Row.attachReport, false, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, objectType, "emailTemplateFileFk",Silhouette.AuditLog.AuditLogControlIds.AssessmentActionOutputEmail.EmailTemplateFileFk, originalRow.emailTemplateFileFk, Row.emailTemplateFileFk, false, auditLogActionId);
			}
		}
		
		
		
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
	        // Values are compared as invariant-culture text, so their formatting does not vary
	        // with the thread culture; null becomes an empty string, so attachReport going from
	        // null to false compares "" with "False" and is logged.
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
	        // Guids are compared in their default string form; unlike the object overload, this
	        // one also passes the new Guid itself to the log item.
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
