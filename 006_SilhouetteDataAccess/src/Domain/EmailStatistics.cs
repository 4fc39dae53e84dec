/*
 * Wraps a statistics row holding two counters, emails sent and system events, as a domain object
 * that can be loaded, saved or deleted with optional audit logging. Get and both Load overloads
 * fetch a row from Database.Instance and pass it through Load(row), whose Row setter clones it
 * into originalRow. Save and Delete first call PopulateAuditItems, which compares row with
 * originalRow and fills the shared auditItems list through the two AddAuditItemIfRequired
 * overloads. They then hand that list to AuditLog before touching the database. After a successful
 * Save the snapshot is taken again, so the next audit reports only later edits.
 */
using System;
using System.Collections.Generic;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Security.Claims;
using NodaTime;
using Silhouette.DataAccess.Framework;
using RowClasses = Silhouette.DataAccess.Domain.RowClasses;


namespace Silhouette.DataAccess.Domain
{

    
	/// <summary>
	/// Generated domain class for EmailStatistics
	/// </summary>
    public class EmailStatistics : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
		/// <summary>
		/// Live row data that the public properties read and write directly; Save sends it to the
		/// database and PopulateAuditItems reads it for the new values.
		/// </summary>
		private RowClasses.EmailStatistics_rowdata row;
        /// <summary>
        /// Snapshot of row as last loaded or saved, taken with Clone(false). It is the baseline for
        /// IsDirty and for the old values in audit entries, and while it is null the audit takes
        /// the add branch.
        /// </summary>
        private RowClasses.EmailStatistics_rowdata originalRow;

		/// <summary>
		/// Setters change only the in-memory row. The value reaches the database on the next Save,
		/// and the audit records it against the originalRow value, for example 5 becoming 7.
		/// </summary>
		public int EmailsSent 
		{
			get { return row.emailsSent; } 
			set { row.emailsSent = value; }
		}
		public int SystemEvents 
		{
			get { return row.systemEvents; } 
			set { row.systemEvents = value; }
		}



		/// <summary>
		/// Wraps whatever SelectTopRow returns; if that is null, Load(row) passes the null back, so
		/// callers must handle a missing statistics row.
		/// </summary>
		public static EmailStatistics Get()
		{
			return Load(Database.Instance.EmailStatistics.SelectTopRow());
		}


		#region IDomainObject Implementation

		/// <summary>
		/// Returns the Id column for this row
		/// </summary>
        public Guid Id
        {
			get { return Row.id; }
		}

        public LoggingType LoggingType => LoggingType.EmailStatistics;
        public RowClasses.EmailStatistics_rowdata Row
		{
			get { return row; }
			// Assigning a row to an object that is not new clones it into originalRow so later
			// edits can be measured. A null row or a new object clears the snapshot, which makes
			// the next audit log every field as added.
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

		/// <summary>
		/// Derived from the row's serverChangeDate via ToUnixTimeTicks; it reads Row and so throws
		/// if no row is set.
		/// </summary>
		public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

        #endregion

        #region INonSoftDeletableDomainObject Implementation

        /// <summary>
        /// Indicates if the object is undefined.  An object is considered
        /// defined if it has an Id from the DB
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            // Guid.Empty is the only value treated as undefined; any other Guid counts as defined
            // even if no such row exists.
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads a specific Instance of EmailStatistics from the database
        /// </summary>
        public static EmailStatistics Load(Guid id)
        {
            return Load(Database.Instance.EmailStatistics.select(id));
        }

        /// <summary>
        /// Loads a specific Instance of EmailStatistics from the database
        /// </summary>
        public static EmailStatistics Load(RowClasses.EmailStatistics_rowdata row)
        {
            // A null row yields null rather than an empty object, so Load(Guid) and Get return
            // null when their select returns null.
            if (row == null)
            {
                return null;
            }
            EmailStatistics obj = new EmailStatistics();
            obj.Row = row;
            return obj;
        }

        /// <summary>
        /// With logChanges true the audit is built and written before the insert or update runs, so
        /// audit entries exist even when the database call then throws.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // New objects are inserted and loaded ones updated. IsNew is cleared only after insert
            // returns, so a failed insert leaves the object new and a retry inserts again.
            if (IsNew)
            {
                try
                {
                    Database.Instance.EmailStatistics.insert(Row);
                }
                catch (Exception e)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.EmailStatistics.update(Row);
            }
            // Taking the snapshot again after the write makes IsDirty false, so the next Save
            // audits only changes made after this one.
            originalRow = row.Clone(false);
        }

        public void Delete()
        {
            // Always logs changes; call Delete(false) to skip the audit.
            Delete(true);
        }

        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                // Passing true sends a loaded object down the deleted branch, which logs each
                // field's old value with an empty new value. An object whose originalRow is null
                // is still logged through the add branch.
                PopulateAuditItems(true);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // The row is removed with the hard-delete flag set, but this object keeps its row and
            // snapshot, so IsDirty and Version still read the removed data.
            Database.Instance.EmailStatistics.delete(Row.id, true);
        }

        #endregion

        #region IAuditable Implementation

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object is always dirty. Otherwise the result depends on the row class's Equals
        /// against the snapshot, and a null row throws here.
        /// </summary>
        public bool IsDirty { get { return IsNew || !row.Equals(originalRow); } }

        #endregion
        private void PopulateAuditItems(bool hardDelete)
        {
            // The audit context user wins; the claims principal lookup runs only when there is no
            // context or no context user.
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            // The list is a field reused across calls, so clearing it stops entries from an
            // earlier Save or Delete from being written again.
            auditItems.Clear();

            //Early exit if both rows are null, nothing to do
            if (Row == null && originalRow == null)
            {
                return;
            }

            //Get these close to beginning, so any change to their access is consistent
            //for enture audit
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(LoggingType);
            // On delete Row may be null, so the id falls back to the snapshot; the case where both
            // rows are null was already ruled out above.
            Guid objectId = Row != null ? Row.id : originalRow.id; 
            if (originalRow == null)
            {
                //New Object Add
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.Id,
                                       default(Guid?),
                                       Row.id, true, auditLogActionId);
                // Passing null with an int picks the object overload, which records an empty old
                // value and the invariant-culture text of the count.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "emailsSent",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.EmailsSent,
                                       null,
                                       Row.emailsSent, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "systemEvents",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.SystemEvents,
                                       null,
                                       Row.systemEvents, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                //Object is being deleted
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.Id,
                                       originalRow.id,
                                       default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "emailsSent",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.EmailsSent,
                                       originalRow.emailsSent,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "systemEvents",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.SystemEvents,
                                       originalRow.systemEvents,
                                       null, true, auditLogActionId);
            }
            else
            {
                //Object is being Modified
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.Id,
                                       originalRow.id,
                                       Row.id, false, auditLogActionId);
                // logAll is false here, so only changed fields are kept. emailsSent going from 5
                // to 7 while systemEvents stays at 3 yields one item, with old "5" and new "7".
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "emailsSent",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.EmailsSent,
                                       originalRow.emailsSent,
                                       Row.emailsSent, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "systemEvents",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailStatistics.SystemEvents,
                                       originalRow.systemEvents,
                                       Row.systemEvents, false, auditLogActionId);
            }
        }
        /// <summary>
        /// Handles non-Guid values by comparing their invariant-culture text. Null on either side
        /// becomes an empty string, so null and an empty string count as equal.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, 
                                            Guid objectId,                                             
                                            string objectType,
                                            string objectProperty,
                                            Guid auditLogControlId,
                                            object oldValue, 
                                            object newValue, 
                                            bool logAll, 
                                            Guid? auditLogActionId = null)
        {
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            // The add and delete branches pass logAll true, so every field is recorded even when
            // both sides match; in the modify branch, equal text skips the field.
            if (logAll || oldValueStr != newValueStr)
            {
                Instant now = SystemClock.Instance.GetCurrentInstant();                
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, 
                                                                  identity, 
                                                                  auditLogControlId, 
                                                                  objectProperty, 
                                                                  oldValueStr, 
                                                                  newValueStr, 
                                                                  now, null, auditLogActionId);
                auditItems.Add(logItem);
            }
        }
        /// <summary>
        /// Chosen for the id because Guid converts better to Guid? than to object. Unlike the
        /// object overload, it also hands newValue itself to LogItems.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity,
                                            Guid objectId,                                            
                                            string objectType, 
                                            string objectProperty,
                                            Guid auditLogControlId,
                                            Guid? oldValue,
                                            Guid? newValue,
                                            bool logAll,
                                            Guid? auditLogActionId = null)
        {
            // Guid.ToString uses the default hyphenated format, so the same id always yields the
            // same text and unchanged ids compare equal.
            string oldValueStr = oldValue != null ? oldValue.Value.ToString() : string.Empty;
            string newValueStr = newValue != null ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueStr != newValueStr)
            {
                Instant now = SystemClock.Instance.GetCurrentInstant();                
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, 
                                                                  identity, 
                                                                  auditLogControlId, 
                                                                  objectProperty, 
                                                                  oldValueStr, 
                                                                  newValueStr, 
                                                                  now, 
                                                                  newValue, 
                                                                  auditLogActionId);
                auditItems.Add(logItem);
            }
        }
        /// <summary>
        /// Shared by PopulateAuditItems, both AddAuditItemIfRequired overloads, Save and Delete; it
        /// holds only the entries from the most recent audit pass.
        /// </summary>
        readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
    }
}



namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Email Statistic Summary class
    /// </summary>
    public class EmailStatisticsSummary
    {
        /// <summary>
        /// Plain settable counters with no row behind them; nothing in this class loads or saves
        /// them.
        /// </summary>
        public int TotalEmailsSent { get; set; }
        public int TotalSystemEvents { get; set; }
        public int PendingEmails { get; set; }
        public int FailedEmails { get; set; }
        public int FatalEmails { get; set; }
        public int SentEmails { get; set; }
    }
}
