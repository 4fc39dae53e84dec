/*
 * Wraps one queued email record as a domain object that keeps the live row next to a snapshot
 * taken when it was loaded or last saved. New instances come from CreateNew and existing ones from
 * Load, and both go through the Row setter, which decides whether a snapshot exists. Save and
 * Delete first turn the difference between snapshot and live row into audit log items through
 * PopulateAuditItems, then call the data layer's insert, update or delete. Status queries and
 * attachment lookups pass straight through to the data layer or to EmailAttachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using AuditLog = Silhouette.DataAccess.Domain.AuditLog;
using NodaTime;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Property setters write straight into the row, so any change shows up in IsDirty and in the
    /// audit diff of the next Save with no extra bookkeeping.
    /// </summary>
    public class Email : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The live row: every property reads and writes it, and it is what the data layer receives
        /// on insert, update and delete.
        /// </summary>
        private Email_rowdata row;
        /// <summary>
        /// Snapshot cloned from the row on load and after each save; it stays null for an object
        /// made by CreateNew until its first save, which is what makes the audit treat that save as
        /// a creation.
        /// </summary>
        private Email_rowdata originalRow;
        /// <summary>
        /// Reused buffer for audit entries; PopulateAuditItems clears it on each call so entries
        /// from an earlier save or delete are not sent again.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Private so instances are built only by CreateNew or Load, which set IsNew and Row in the
        /// order the snapshot logic depends on.
        /// </summary>
        private Email()
        {

	}

        /// <summary>
        /// The title of the email for viewing in the Email Queue
        /// </summary>
        public string Subject
        {
            get { return row.subject; }
            set { row.subject = value; }
        }

        public string Body
        {
            get { return row.body; }
            set { row.body = value; }
        }

        public string To
        {
            get { return row.to; }
            set { row.to = value; }
        }

        /// <summary>
        /// The enum is stored in the row as its integer value and cast back on each read.
        /// </summary>
        public EmailStatus Status
        {
            get { return (EmailStatus)row.status; }
            set { row.status = (int)value; }
        }

        /// <summary>
        /// No setter, so the value is fixed by CreateNew or by the loaded row.
        /// </summary>
        public Guid? SystemEventId
        {
            get { return row.systemEventId; }
        }

        public DateTime CreatedDateTime
        {
            get { return row.created; }
        }
        public DateTime? LastRetryDateTime
        {
            get { return row.lastRetryDate; }
            set { row.lastRetryDate = value; }
        }

        public DateTime? NextRetryDateTime
        {
            get { return row.nextRetryDate; }
            set { row.nextRetryDate = value; }
        }

        /// <summary>
        /// Nullable on both sides, so an email with no retry schedule stores a null int rather than
        /// a default enum value.
        /// </summary>
        public EmailRetryFrequency? RetryFrequency
        {
            get { return (EmailRetryFrequency?)row.retryFrequency; }
            set { row.retryFrequency = (int?)value; }
        }

	    /// <summary>
	    /// Fixed at creation; CreateNew defaults it to EmailType.Assessment.
	    /// </summary>
	    public EmailType Type
	    {
		    get { return (EmailType)row.type; }
	    }

	    #region Construction
        /// <summary>
        /// Builds an unsaved email with status Pending and a UTC creation time from the NodaTime
        /// system clock; nothing is written until Save.
        /// </summary>
        public static Email CreateNew(string subject, string body, string to, Guid? systemEventId = null, EmailType type = EmailType.Assessment)
        {
            // The initializer assigns IsNew before Row, so IsNew is already true when the Row
            // setter runs and no snapshot is taken; with the order swapped, IsNew would still be
            // false at that moment, a snapshot would be cloned, and the first Save would log a
            // field-by-field diff instead of a creation.
            Email obj = new Email
            {
                IsNew = true,
                Row = new Email_rowdata
                {
                    subject = subject,
                    body = body,
                    to = to,
                    status = (int)EmailStatus.Pending,
                    systemEventId = systemEventId,
                    created = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),
                    type = (int)type
                }
            };

            return obj;
        }
	    #endregion

        #region Should be in equivalence class
        /// <summary>
        /// Looks up attachments by email id without loading the email;
        /// EmailAttachment.SelectByEmail returns an empty list rather than null when there are
        /// none.
        /// </summary>
        public static IList<EmailAttachment> GetAttachments(Guid emailId)
        {
            return EmailAttachment.SelectByEmail(emailId);
        }

        public IList<EmailAttachment> GetAttachments()
        {
            return EmailAttachment.SelectByEmail(Id);
        }
        #endregion

        #region Super Search Functions
        /// <summary>
        /// Gets a list of emails from the Email Queue with their current status.
        /// </summary>
        /// <param name="status">
        /// The current status of the email queue item.
        /// </param>
        /// <param name="offset">
        /// If the results need paging, the offset says how far to skip to get to the next page.
        /// </param>
        /// <param name="fetch">
        /// If the results need paging, the fetch says how many items to get.
        /// </param>
        /// <returns>
        /// The list of email queue items.
        /// </returns>
        public static List<Email> SelectByEmailStatus(EmailStatus status, int offset, int fetch, DateTime? nextRetryDateTimeUtc = null)
        {
            // Each returned row goes through Load(Email_rowdata), so every Email in the list
            // carries its own snapshot and can be changed and saved with a correct audit diff;
            // offset, fetch and the optional retry time reach the data layer unchanged.
            return Database.Instance.Email.SelectByEmailStatus(status, offset, fetch, nextRetryDateTimeUtc).Select(Load).ToList();
        }
        /// <summary>
        /// Counts in the data layer without loading any rows; the date range and includeDeleted are
        /// passed through as given.
        /// </summary>
        public static int CountByEmailStatus(EmailStatus emailStatus, DateTime? from = null, DateTime? to = null, bool includeDeleted = false)
        {
            return Database.Instance.Email.CountByEmailStatus(emailStatus, from, to, includeDeleted);
        }
        #endregion
        /// <summary>
        /// Reads through Row, so it throws if the row is null.
        /// </summary>
        public Guid Id { get { return Row.id; } }

        // SilhouetteAudit v.2
        public LoggingType LoggingType
        {
            // PopulateAuditItems hands this to AuditLog.GetLoggingType.
            get { return LoggingType.Email; }
        }

        // SilhouetteAudit v.2
        public Email_rowdata Row
        {
            get { return row; }
            // Internal, so only this assembly can swap the row; a snapshot is cloned only for a
            // non-null row on an object that is not new, which is the state Load sets up.
            internal set
            {
                row = value;
                if ((value != null) && (IsNew == false))
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }

        public long Version
        {
            // Derived from the row's serverChangeDate, so it moves whenever the stored change date
            // does.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// True from CreateNew until the first insert succeeds; Load leaves it false.
        /// </summary>
        public bool IsNew { get; protected set; }
        public bool IsDirty
        {
            // A new object is always dirty; otherwise the result rests on the row type's Equals
            // comparing the live row with the snapshot.
            get { return IsNew || (row.Equals(originalRow) == false); }
        }

        /// <summary>
        /// Guid.Empty marks an id that has not been assigned.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static Email Load(Guid id)
        {
            // The cast reaches the data layer's select; a missing id gives a null row, which the
            // overload below turns into a null result.
            return Load(((IDataAccessBase<Email_rowdata>)Database.Instance.Email).select(id));
        }

        public static Email Load(Email_rowdata row)
        {
            // A null row yields null rather than an empty Email, so callers of both Load overloads
            // must check for null.
            if (row == null) return null;
            Email email = new Email();
            // IsNew is still false here, so this assignment clones the snapshot that later audits
            // diff against.
            email.Row = row;
            return email;
        }

        /// <summary>
        /// Audit entries are built and written before the database call; with logChanges false
        /// nothing is logged, but the row is still written and the snapshot refreshed.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(false);
                // Skips the log call when no item was produced, as for an update that changed no
                // field.
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // Insert for a CreateNew object, update for a loaded or already saved one.
            if (IsNew)
            {
                // The catch rethrows unchanged, so if insert fails IsNew stays true and a later
                // Save tries the insert again.
                try
                {
                    Database.Instance.Email.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.Email.update(Row);
            }

            // Refreshes the snapshot from the row just written; for a new object this replaces the
            // null snapshot, so the next Save diffs instead of logging a creation.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            // Audit logging is on by default.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // Marking isDeleted on the live row before diffing makes a soft delete show in the
                // audit as isDeleted going from False to True; a hard delete leaves the row as it
                // is.
                if (hardDelete == false)
                {
                    row.isDeleted = true;
                }
                // Passing hardDelete sends a hard delete into the branch that records every
                // snapshot value with an empty new value.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            ((IDataAccessBase<Email_rowdata>)Database.Instance.Email).delete(Row.id, hardDelete);
        }

        /// <summary>
        /// Fills auditItems for one save or delete by choosing a case: no snapshot means a creation
        /// and every field is logged with an empty old value; a null row or a hard delete logs
        /// every snapshot value with an empty new value; otherwise a field is logged only when its
        /// old and new text differ.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the ambient AuditContext when one is set, otherwise from the
            // current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // With neither row nor snapshot there is nothing to describe, so the cleared list
            // stays empty and callers skip logging.
            if (Row == null && originalRow == null) return;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Falls back to the snapshot's id when the row is null, the case the deletion branch
            // handles.
            Guid objectId = (Row != null ? Row.id : originalRow.id);

            // if originalRow is null then only log the new values
            if (originalRow == null)
            {
                // logAll is true so fields are recorded even when empty; Guid-typed fields such as
                // id bind to the Guid? overload, because both null and a Guid convert better to
                // Guid? than to object.
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id),AuditLogControlIds.Email.Id ,null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.subject), AuditLogControlIds.Email.Subject, null, Row.subject, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.body), AuditLogControlIds.Email.Body, null, Row.body, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.to), AuditLogControlIds.Email.To,null, Row.to, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.created), AuditLogControlIds.Email.Created, null, Row.created, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.systemEventId), AuditLogControlIds.Email.SystemEventId, null, Row.systemEventId, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.status), AuditLogControlIds.Email.Status, null, Row.status, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.Email.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.Email.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.retryFrequency), AuditLogControlIds.Email.RetryFrequency, null, Row.retryFrequency, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.nextRetryDate), AuditLogControlIds.Email.NextRetryDate, null, Row.nextRetryDate, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.lastRetryDate), AuditLogControlIds.Email.LastRetryDate, null, Row.lastRetryDate, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.type), AuditLogControlIds.Email.Type, null, Row.type, true, auditLogActionId);
            }
            // if row is null then the row has been scheduled for deletion or deleted
            else if (Row == null || hardDelete)
            {
                // Every snapshot field is logged even when empty, giving a full record of what was
                // removed.
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.id), AuditLogControlIds.Email.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.subject), AuditLogControlIds.Email.Subject, originalRow.subject, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.body), AuditLogControlIds.Email.Body, originalRow.body, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.to), AuditLogControlIds.Email.To, originalRow.to, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.created), AuditLogControlIds.Email.Created, originalRow.created, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.systemEventId), AuditLogControlIds.Email.SystemEventId, originalRow.systemEventId, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.status), AuditLogControlIds.Email.Status, originalRow.status, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.isDeleted), AuditLogControlIds.Email.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.modSyncState), AuditLogControlIds.Email.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.retryFrequency), AuditLogControlIds.Email.RetryFrequency, originalRow.retryFrequency, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.nextRetryDate), AuditLogControlIds.Email.NextRetryDate, originalRow.nextRetryDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.lastRetryDate), AuditLogControlIds.Email.LastRetryDate, originalRow.lastRetryDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.type), AuditLogControlIds.Email.Type, originalRow.type, null, true, auditLogActionId);
            }
            // else the existing row has been changed
            else
            {
                // The same field list compared old against new with logAll false, so only fields
                // whose text differs produce items.
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.id), AuditLogControlIds.Email.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.subject), AuditLogControlIds.Email.Subject, originalRow.subject, Row.subject, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.body), AuditLogControlIds.Email.Body, originalRow.body, Row.body, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.to), AuditLogControlIds.Email.To, originalRow.to, Row.to, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.created), AuditLogControlIds.Email.Created, originalRow.created, Row.created, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.systemEventId), AuditLogControlIds.Email.SystemEventId, originalRow.systemEventId, Row.systemEventId, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.status), AuditLogControlIds.Email.Status, originalRow.status, Row.status, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.isDeleted), AuditLogControlIds.Email.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.modSyncState), AuditLogControlIds.Email.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.retryFrequency), AuditLogControlIds.Email.RetryFrequency, originalRow.retryFrequency, Row.retryFrequency, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.nextRetryDate), AuditLogControlIds.Email.NextRetryDate, originalRow.nextRetryDate, Row.nextRetryDate, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.lastRetryDate), AuditLogControlIds.Email.LastRetryDate, originalRow.lastRetryDate, Row.lastRetryDate, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Email_rowdata.type), AuditLogControlIds.Email.Type, originalRow.type, Row.type, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Handles every field that is not a Guid: both values become invariant-culture strings,
        /// null becomes an empty string, and an item is added when logAll is set or the strings
        /// differ.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Invariant culture keeps dates and numbers formatted the same under any locale, so an
            // unchanged DateTime never looks changed because of culture settings.
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            // The comparison is on text, so null and an empty string count as equal: a subject
            // going from null to "" gives "" on both sides and no item unless logAll is true.
            if (logAll || oldValueStr != newValueStr)
            {
                // The timestamp is read from the system clock per item; this overload passes null
                // where the Guid overload passes the new Guid.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(item);
            }
        }

        /// <summary>
        /// Takes Guid and nullable Guid fields such as id and systemEventId, formatting each with
        /// Guid.ToString and turning a missing value into an empty string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueStr = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueStr = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueStr != newValueStr)
            {
                // Unlike the object overload, hands the new Guid itself to the log item as well as
                // its text.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(item);
            }
        }
    }
}
