/*
 * Wraps one ReportTemplate_rowdata row as a domain object that is created, loaded, saved and
 * deleted through Database.Instance.ReportTemplate, with optional audit logging of field changes.
 * Loading or saving stores a clone of the row in originalRow, and both IsDirty and the audit code
 * compare the live row against that snapshot. Save and Delete first build audit items with
 * PopulateAuditItems and pass them to AuditLog.LogChanges, then make the database call, so the
 * snapshot still holds the pre-write values while the diff is built. Both AddAuditItemIfRequired
 * overloads turn values into strings and emit an item when logging everything or when the strings
 * differ.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Common.Util;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Silhouette.DataAccess.Domain
{
	public class ReportTemplate : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		private ReportTemplate_rowdata row;
		/// <summary>
		/// Snapshot of the row as last loaded or saved; it is null while the object is new, which
		/// is what sends PopulateAuditItems down its insert branch.
		/// </summary>
		private ReportTemplate_rowdata originalRow;

			/// <summary>
			/// Buffer reused across calls: PopulateAuditItems clears it first, so entries from an
			/// earlier Save or Delete never carry over.
			/// </summary>
			private readonly List <AuditLog.LogItems> auditItems    = new List <AuditLog.LogItems>();
		
		public   string Name                   { get { return Row.name; } set { Row.name = value; } }


		public   static ReportTemplate CreateNew( string reportTemplateName )
		{
			// Only name and creationDate are filled in; id and the other columns keep the row
			// class defaults.
			var row = new ReportTemplate_rowdata() { name = reportTemplateName, creationDate = SystemTime.UtcNow() };	
			// The initializer assigns IsNew before Row, and the Row setter reads IsNew, so it sees
			// true and leaves originalRow null instead of taking a snapshot.
			return new ReportTemplate() { IsNew = true, Row = row };
		}

		public   static List <ReportTemplate> SelectAll()
		{
			// Each row from select() is wrapped by Load(ReportTemplate_rowdata), so a null row
			// would become a null list entry.
			return Database.Instance.ReportTemplate.select().Select( Load ).ToList();
		}
		
		public   static ReportTemplate SelectByName( string name )
		{
			return Database.Instance.ReportTemplate.SelectByName( name );
		}
		
		public   static ReportTemplate Load( Guid id, bool includeDeleted )	
		{
			// includeDeleted is handed to the select so soft-deleted rows can be fetched as well;
			// if the select returns null, so does this method.
			return Load( Database.Instance.ReportTemplate.select( id, includeDeleted ) );
		}

		public   Guid      Id                        { get { return Row.id; } }

		public   LoggingType LoggingType             { get { return LoggingType.ReportTemplate; } }

		/// <summary>
		/// Every assignment resets the baseline: a loaded object gets a fresh clone as originalRow,
		/// while a new object or a null value clears it.
		/// </summary>
		public   ReportTemplate_rowdata Row { get { return row; } internal set { row = value; if (value != null && IsNew == false) originalRow = value.Clone(false /* cloneId */); else originalRow = null; } }

		public   long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

		public   bool IsNew { get; protected set; }

		public   bool IsDirty
		{
			get
			{
				var result = IsNew;
				if (result == false)
				{
					// A new object always counts as dirty; otherwise the result is whatever the
					// row class's Equals reports against the last snapshot.
					result = !row.Equals(originalRow);
				}
				return result;
			}
		}

		public   static bool IsUndefinedId( Guid id )
		{
			return id == Guid.Empty;
		}
		public   static ReportTemplate Load(Guid id)
		{
			return Load(Database.Instance.ReportTemplate.select(id));
		}
		/// <summary>
		/// Rows passed here are treated as already stored: IsNew stays false, so the Row setter
		/// snapshots the row as the baseline for dirty checks and audits.
		/// </summary>
		public   static ReportTemplate Load(ReportTemplate_rowdata row)
		{
			if (row == null)
			{
				return null;
			}
			var result = new ReportTemplate();
			result.Row = row;
			return result;
		}
		public   void Save( bool logChanges )
		{
			if( logChanges )
			{
				// Auditing comes before the write because it diffs Row against originalRow, which
				// is refreshed only at the end of this method; diffing afterwards would find no
				// changes.
				PopulateAuditItems( false );
				if( auditItems.Count > 0 )
				{
					AuditLog.LogChanges( auditItems );
				}
			}
			
			if ( IsNew )
			{
				try
				{
					Database.Instance.ReportTemplate.insert( Row );
				}
				catch ( Exception e )
				{
					throw;
				}
				// IsNew becomes false only after the insert returns; if it throws, the object
				// stays new and a later Save tries the insert again.
				IsNew = false;
			}
			else
			{
				Database.Instance.ReportTemplate.update( Row );
			}
			// The new snapshot becomes the baseline for the next audit diff and dirty check.
			originalRow = row.Clone( false /*cloneId*/ );
		}
		public   void Delete( bool hardDelete )
		{
			Delete( hardDelete, true/*logChanges*/ );
		}

		public   void Delete( bool hardDelete, bool logChanges )
		{
			if( logChanges )
			{
				if ( !hardDelete )
				{
					// For a soft delete the in-memory flag is set before auditing so the diff
					// records it, e.g. isDeleted logged with old "False" and new "True". With
					// logChanges false the row object is left untouched.
					row.isDeleted = true;
				}

				PopulateAuditItems( hardDelete );
				if( auditItems.Count > 0 )
				{
					AuditLog.LogChanges( auditItems );
				}
			}
			
			// The row object and its snapshot are not refreshed after this call.
			Database.Instance.ReportTemplate.delete( Row.id, hardDelete );
		}

			private void PopulateAuditItems( bool hardDelete )
			{
				// The user comes from the current AuditContext when there is one, otherwise from
				// ClaimsPrincipal.Current through GetAuditLogUser.
				var identity   = Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
				auditItems.Clear();

				if (Row == null && originalRow == null)
				{
					return;
				}

				Guid? auditLogActionId   = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
				string 				objectType 	= AuditLog.GetLoggingType(LoggingType);
				Guid objectId   = Row != null ? Row.id : originalRow.id;

				if( originalRow == null )
				{
					// No snapshot means an insert, so every field is logged with an empty old
					// value. The id calls pass Guid values and bind to the Guid? overload, where
					// default is null and is logged as an empty string.
					AddAuditItemIfRequired( identity, objectId, objectType, "id",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.Id,   default, Row.id, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "name",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.Name,   null, Row.name, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "creationDate",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.CreationDate,   null, Row.creationDate, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "modSyncState",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.ModSyncState,   null, Row.modSyncState, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "isDeleted",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.IsDeleted,   null, Row.isDeleted, true, auditLogActionId );
				}
				else if (Row == null || hardDelete)
				{
					// Hard delete or no live row: every field is logged with the snapshot value as
					// old and an empty new value.
					AddAuditItemIfRequired( identity, objectId, objectType, "id",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.Id,   originalRow.id, default, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "name",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.Name,   originalRow.name, null, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "creationDate",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.CreationDate,   originalRow.creationDate, null, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "modSyncState",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.ModSyncState,   originalRow.modSyncState, null, true, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "isDeleted",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.IsDeleted,   originalRow.isDeleted, null, true, auditLogActionId );
				}
				else
				{
					// Update or soft delete: logAll is false, so only fields whose string forms
					// differ are logged, e.g. a name changed from "A" to "B" yields one item.
					AddAuditItemIfRequired( identity, objectId, objectType, "id",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.Id,   originalRow.id, Row.id, false, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "name",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.Name,   originalRow.name, Row.name, false, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "creationDate",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.CreationDate,   originalRow.creationDate, Row.creationDate, false, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "modSyncState",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.ModSyncState,   originalRow.modSyncState, Row.modSyncState, false, auditLogActionId );
					AddAuditItemIfRequired( identity, objectId, objectType, "isDeleted",   Silhouette.AuditLog.AuditLogControlIds.ReportTemplate.IsDeleted,   originalRow.isDeleted, Row.isDeleted, false, auditLogActionId );
				}
			}

			private void AddAuditItemIfRequired( Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null )
			{
				// Values are compared as invariant-culture strings, so the thread culture does not
				// affect them; null becomes an empty string, so null and "" count as equal and
				// produce no item.
				string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
				string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

				if( logAll || oldValueString != newValueString )
				{
					var itemToLog = new AuditLog.LogItems( objectId, identity, auditLogControlId
						, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId );
						
					auditItems.Add(itemToLog);
				}
			}
			private void AddAuditItemIfRequired( Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null )
			{
				// Same rule as the object overload, but Guids use their default ToString, and the
				// new Guid itself is also passed on to LogItems.
				string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
				string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

				if( logAll || oldValueString != newValueString )
				{
					var itemToLog = new AuditLog.LogItems( objectId, identity, auditLogControlId
						, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId: auditLogActionId );

					auditItems.Add( itemToLog );
				}
			}
	}
}
