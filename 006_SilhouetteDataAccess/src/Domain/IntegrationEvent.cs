/*
 * Wraps one integration-event row as a domain object that loads, saves and deletes against the
 * database. The row holds a system event's payload and type, a status and a retry schedule.
 * CreateNew starts an event as Pending with a UTC creation time, while SelectBySystemEvent and
 * Load rebuild events from stored rows. Status and the retry fields can be set through properties
 * but reach the database only on Save. Each instance keeps a snapshot of its row from load or the
 * last save, and Save and Delete diff it against the live row to build audit items, logged before
 * the write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Common.Util;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	public class IntegrationEvent : Silhouette.DataAccess.Framework.IDomainObject, Silhouette.DataAccess.Framework.ISoftDeletableDomainObject, IVersioned
	{
		#region Fields

		/// <summary>
		/// Live row behind every property, and the one Save writes.
		/// </summary>
		private IntegrationEvent_rowdata row;
		/// <summary>
		/// Baseline copy used for IsDirty and the audit diff. It is null for an unsaved event.
		/// </summary>
		private IntegrationEvent_rowdata originalRow;

		#endregion Fields


		#region Properties

		public Guid SystemEventId
		{
			get { return Row.systemEventFk; }
		}

		public string EventData
		{
			get { return Row.eventData; }
		}

		public SilhouetteSystemEvent EventType
		{
			// The stored integer is cast to the enum with no range check.
			get { return (SilhouetteSystemEvent)Row.eventType; }
		}

        public DateTime? LastRetryDate
        {
            get { return Row.lastRetryDate; }
            // The retry and status setters change only the live row. IsDirty then turns true, and
            // Save persists and audits the change.
            set { Row.lastRetryDate = value; }
        }

        public IntegrationEventRetryFrequency? RetryFrequency
        {
            // A null stored frequency stays null; otherwise the integer is cast to the enum. The
            // setter maps back the same way, so assigning null clears the column.
            get { return Row.retryFrequency.HasValue ? (IntegrationEventRetryFrequency)Row.retryFrequency.Value : (IntegrationEventRetryFrequency?)null; }
            set { Row.retryFrequency = value.HasValue ? (int)value.GetValueOrDefault() : (int?)null; }
        }

        public IntegrationEventStatus Status
		{
			// Read and written as the stored integer.
			get { return (IntegrationEventStatus) Row.status; }
			set { Row.status = (int) value; }
		}

        public DateTime? NextRetryDate
        {
            get { return Row.nextRetryDate; }
            set { Row.nextRetryDate = value; }
        }

		#endregion Properties


		#region Constructors

		/// <summary>
		/// Builds an unsaved Pending event stamped with the current UTC time, and sets no id here.
		/// IsNew comes before Row, so the snapshot stays null and the first Save inserts and audits
		/// every field as created.
		/// </summary>
		public static IntegrationEvent CreateNew(Guid systemEventId, string eventData, SilhouetteSystemEvent eventType)
		{
			return new IntegrationEvent
			{
				IsNew = true,
				Row = new IntegrationEvent_rowdata
				{
					created = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),
					eventData = eventData,
					eventType = (int) eventType,
					systemEventFk = systemEventId,
					status = (int)IntegrationEventStatus.Pending,
				}
			};
		}

		public static List<IntegrationEvent> SelectBySystemEvent(Guid systemEventId)
		{
            // Each selected row goes through Load, so every item starts stored and clean with its
            // own snapshot.
            var eventData = Database.Instance.IntegrationEvent.SelectBySystemEvent(systemEventId).Select(Load).ToList();
			return eventData;
		}
		#endregion Constructors


		#region Domain Properties

		public Guid Id
		{
			get { return Row.id; }
		}

        public LoggingType LoggingType
        {
            get { return LoggingType.IntegrationEvent; }
        }

        public IntegrationEvent_rowdata Row
		{
			get { return this.row; }
			internal set
			{
				this.row = value;
				// Only rows attached to a stored object get a snapshot; a new object keeps none
				// until its first Save.
				if (value != null && !this.IsNew)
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
			// Changes only when the row's server change date does.
			get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
		}
		#endregion Domain Properties


		#region Domain Operations

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// A new event counts as dirty whatever it holds. Otherwise the result depends on the
			// row type's Equals against the snapshot.
			get { return IsNew || !row.Equals(originalRow); }
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

        public static IntegrationEvent Load(Guid id)
        {
            // Yields null when no row comes back for the id.
            return Load(Database.Instance.IntegrationEvent.select(id));
        }


		public static IntegrationEvent Load(IntegrationEvent_rowdata row)
		{
			// IsNew stays false here, so assigning Row snapshots it and the event starts clean.
			return row == null
				? null
				: new IntegrationEvent
				{
					Row = row
				};
		}

		/// <exception cref="DataException">If the data could not be saved to the database.</exception>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Audited as a save, never a removal, so a stored event logs only its changed
				// fields.
				PopulateAuditItems(false);

				if (auditItems.Count > 0)
				{
					Silhouette.DataAccess.Domain.AuditLog.LogChanges(auditItems);
				}
			}

			if (this.IsNew)
			{
				try
				{
					Database.Instance.IntegrationEvent.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}

				// After a successful insert the event counts as stored, so the next Save updates.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.IntegrationEvent.update(Row);
			}

			// Resets the baseline so IsDirty is false and later audits diff against the saved
			// state.
			this.originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			// Audits unless the two-argument overload is called with false.
			Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// Marking the in-memory row before building audit items makes isDeleted appear
					// as a changed field.
					this.row.isDeleted = true;
				}

				// A hard delete with a snapshot logs every field as removed. A soft delete logs
				// isDeleted plus any other unsaved edits.
				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
				{
					Silhouette.DataAccess.Domain.AuditLog.LogChanges(auditItems);
				}
			}

			// The call takes only the id and the flag, so the row's other pending edits are not
			// written.
			Database.Instance.IntegrationEvent.delete(this.Row.id, hardDelete);
		}

        /// <summary>
        /// Holds only the items of the latest save or delete; PopulateAuditItems clears it first.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		private void PopulateAuditItems(bool hardDelete)
		{
            // Uses the ambient audit context's user when one is set, and the current claims
            // principal otherwise.
            var auditUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			auditItems.Clear();

			// With neither a live row nor a snapshot there is nothing to log.
			if (this.Row == null && this.originalRow == null)
			{
				return;
			}

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(this.LoggingType);
			// Falls back to the snapshot's id when the live row is gone.
			var objectId = Row != null
				? Row.id
				: originalRow.id;

			// Creation: every field is logged with an empty old value, even when unchanged. Row is
			// non-null here because the both-null case returned earlier.
			if (originalRow == null)
			{
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "id", AuditLogControlIds.IntegrationEvent.Id, (Guid?) null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "eventData", AuditLogControlIds.IntegrationEvent.EventData, null, Row.eventData, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "eventType", AuditLogControlIds.IntegrationEvent.EventType, null, Row.eventType, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "created", AuditLogControlIds.IntegrationEvent.Created, null, Row.created, true, auditLogActionId);
                // systemEventFk is a Guid, so this and the other systemEventFk calls select the
                // Guid? overload.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "systemEventFk", AuditLogControlIds.IntegrationEvent.SystemEventFk, (Guid?) null, Row.systemEventFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "status", AuditLogControlIds.IntegrationEvent.Status, null, Row.status, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "isDeleted", AuditLogControlIds.IntegrationEvent.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                // A null retryFrequency, nextRetryDate or lastRetryDate is logged as an empty
                // string.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "retryFrequency", AuditLogControlIds.IntegrationEvent.RetryFrequency, null, Row.retryFrequency, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "nextRetryDate", AuditLogControlIds.IntegrationEvent.NextRetryDate, null, Row.nextRetryDate, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "lastRetryDate", AuditLogControlIds.IntegrationEvent.LastRetryDate, null, Row.lastRetryDate, true, auditLogActionId);
            }
			else if (this.Row == null || hardDelete)
            {
                // Removal: every snapshot field is logged with an empty new value.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "id", AuditLogControlIds.IntegrationEvent.Id, originalRow.id, (Guid?) null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "eventData", AuditLogControlIds.IntegrationEvent.EventData, originalRow.eventData, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "eventType", AuditLogControlIds.IntegrationEvent.EventType, originalRow.eventType, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "created", AuditLogControlIds.IntegrationEvent.Created, originalRow.created, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "systemEventFk", AuditLogControlIds.IntegrationEvent.SystemEventFk, originalRow.systemEventFk, (Guid?) null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "status", AuditLogControlIds.IntegrationEvent.Status, originalRow.status, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "isDeleted", AuditLogControlIds.IntegrationEvent.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "retryFrequency", AuditLogControlIds.IntegrationEvent.RetryFrequency, originalRow.retryFrequency, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "nextRetryDate", AuditLogControlIds.IntegrationEvent.NextRetryDate, originalRow.nextRetryDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "lastRetryDate", AuditLogControlIds.IntegrationEvent.LastRetryDate, originalRow.lastRetryDate, null, true, auditLogActionId);
            }
            else
			{
                // Update: only fields whose text form changed are logged. For example, status 0 to
                // 1 gives "0" and "1", one item, while an untouched eventData gives none.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "id", AuditLogControlIds.IntegrationEvent.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "eventData", AuditLogControlIds.IntegrationEvent.EventData, originalRow.eventData, Row.eventData, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "eventType", AuditLogControlIds.IntegrationEvent.EventType, originalRow.eventType, Row.eventType, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "created", AuditLogControlIds.IntegrationEvent.Created, originalRow.created, Row.created, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "systemEventFk", AuditLogControlIds.IntegrationEvent.SystemEventFk, originalRow.systemEventFk, Row.systemEventFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "status", AuditLogControlIds.IntegrationEvent.Status, originalRow.status, Row.status, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "isDeleted", AuditLogControlIds.IntegrationEvent.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "retryFrequency", AuditLogControlIds.IntegrationEvent.RetryFrequency, originalRow.retryFrequency, Row.retryFrequency, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "nextRetryDate", AuditLogControlIds.IntegrationEvent.NextRetryDate, originalRow.nextRetryDate, Row.nextRetryDate, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "lastRetryDate", AuditLogControlIds.IntegrationEvent.LastRetryDate, originalRow.lastRetryDate, Row.lastRetryDate, false, auditLogActionId);
            }
		}

        private void AddAuditItemIfRequired(AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            object oldValue,
            object newValue,
            bool logAll,
            Guid? auditLogActionId = default)
        {
            // Values are rendered in the invariant culture, so dates and numbers log the same text
            // on any machine locale.
            var oldValueString = oldValue != null
                ? Convert.ToString(oldValue, CultureInfo.InvariantCulture)
                : string.Empty;
            var newValueString = newValue != null
                ? Convert.ToString(newValue, CultureInfo.InvariantCulture)
                : string.Empty;
            if (logAll
                || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId,
                    objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            Guid? oldValue,
            Guid? newValue,
            bool logAll,
            Guid? auditLogActionId = default)
        {
            // The Guid? overload writes default hyphenated text and also passes the raw new Guid
            // to LogItems.
            var oldValueString = oldValue != null
                ? oldValue.Value.ToString()
                : string.Empty;
            var newValueString = newValue != null
                ? newValue.Value.ToString()
                : string.Empty;
            if (logAll
                || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, 
                    objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }
		#endregion Domain Operations
	}
}
