/*
 * Wraps one email attachment record, a stored attachment string tied to an email by its id, as a
 * domain object that keeps a live row and a snapshot from load or last save. CreateNew and Load
 * build instances through the Row setter, which clones a snapshot only for loaded rows. Save and
 * Delete turn the difference between snapshot and row into audit items, then call the data layer's
 * insert, update or delete. SelectByEmail is the lookup that Email.GetAttachments relies on.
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
    /// The Attachment setter writes straight into the row, so a change shows up in IsDirty and in
    /// the next Save's audit diff.
    /// </summary>
    public class EmailAttachment : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The live row that properties read and write and that the data layer receives on insert,
        /// update and delete.
        /// </summary>
        private EmailAttachment_rowdata row;
        /// <summary>
        /// Snapshot cloned on load and after each save; null for an object made by CreateNew until
        /// its first save, so that save is audited as a creation.
        /// </summary>
        private EmailAttachment_rowdata originalRow;
        /// <summary>
        /// Reused audit buffer, cleared at the start of each PopulateAuditItems call.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Private so instances come only from CreateNew or Load.
        /// </summary>
        private EmailAttachment()
        {

	    }

        /// <summary>
        /// Gets a string with the path of the attachment
        /// </summary>
        public string Attachment
        {
            get { return row.attachment; }
            set { row.attachment = value; }
        }

	    #region Construction
        /// <summary>
        /// Builds an unsaved attachment linked to emailId with a UTC creation time from the
        /// NodaTime clock; nothing here checks that the email exists, and nothing is written until
        /// Save.
        /// </summary>
        public static EmailAttachment CreateNew(string attachment, Guid emailId)
        {
            // IsNew is assigned before Row, so the Row setter sees a new object and leaves the
            // snapshot null; in the other order a snapshot would be cloned and the first Save
            // would log a diff instead of a creation.
            EmailAttachment obj = new EmailAttachment
            {
                IsNew = true,
                Row = new EmailAttachment_rowdata
                {
                    created = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),
                    attachment = attachment,
                    emailFk = emailId
                }
            };

            return obj;
        }
	    #endregion

        #region Should be in equivalence class
        public static IList<EmailAttachment> SelectByEmail(Guid emailId)
        {
            // A null result from the data layer is replaced by an empty list, so callers get an
            // empty list rather than null for an email with no attachments.
            var collection = Database.Instance.EmailAttachment.SelectByEmail(emailId) ?? new List<EmailAttachment_rowdata>();
            // Each row goes through Load(EmailAttachment_rowdata), giving every attachment its own
            // snapshot for later audited saves.
            return collection.Select(Load).ToList();
        }
        #endregion

        /// <summary>
        /// Reads through Row, so it throws if the row is null.
        /// </summary>
        public Guid Id { get { return Row.id; } }

        // SilhouetteAudit v.2
        public LoggingType LoggingType
        {
            get { return LoggingType.EmailAttachment; }
        }

        // SilhouetteAudit v.2
        public EmailAttachment_rowdata Row
        {
            get { return row; }
            // Internal, so only this assembly can swap the row; the snapshot is cloned only for a
            // non-null row on an object that is not new.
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
            // comparing live row and snapshot.
            get { return IsNew || (row.Equals(originalRow) == false); }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static EmailAttachment Load(Guid id)
        {
            // A missing id gives a null row, and the overload below then returns null.
            return Load(((IDataAccessBase<EmailAttachment_rowdata>)Database.Instance.EmailAttachment).select(id));
        }

        public static EmailAttachment Load(EmailAttachment_rowdata row)
        {
            // Null in, null out, so callers must check the result.
            if (row == null) return null;
            EmailAttachment emailAttachment = new EmailAttachment();
            // IsNew is false here, so this assignment takes the snapshot later audits diff
            // against.
            emailAttachment.Row = row;
            return emailAttachment;
        }

        /// <summary>
        /// Audit entries are written before the database call; with logChanges false the row is
        /// still written and the snapshot refreshed.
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

            if (IsNew)
            {
                // The catch rethrows unchanged, so a failed insert leaves IsNew true and the next
                // Save tries inserting again.
                try
                {
                    Database.Instance.EmailAttachment.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.EmailAttachment.update(Row);
            }

            // Refreshes the snapshot so the next Save logs only later changes; for a new object
            // this ends creation-style logging.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // Setting isDeleted first makes a soft delete appear in the audit as isDeleted
                // changing, for example from False to True.
                if (hardDelete == false)
                {
                    row.isDeleted = true;
                }
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            ((IDataAccessBase<EmailAttachment_rowdata>)Database.Instance.EmailAttachment).delete(Row.id, hardDelete);
        }

        /// <summary>
        /// Chooses one case: no snapshot logs every field as created with an empty old value; a
        /// null row or hard delete logs every snapshot value with an empty new value; otherwise
        /// only fields whose old and new text differ are logged.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the ambient AuditContext when set, otherwise from the current
            // claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // Nothing to describe without row or snapshot, so the list stays empty and callers
            // skip logging.
            if (Row == null && originalRow == null) return;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Falls back to the snapshot's id when the row is null.
            Guid objectId = (Row != null ? Row.id : originalRow.id);

            // if originalRow is null then only log the new values
            if (originalRow == null)
            {
                // id and emailFk are Guid-typed, so they bind to the Guid? overload; the string,
                // date and flag fields bind to the object overload.
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id),AuditLogControlIds.EmailAttachment.Id ,null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attachment), AuditLogControlIds.EmailAttachment.Attachment, null, Row.attachment, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.created), AuditLogControlIds.EmailAttachment.Created, null, Row.created, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.emailFk), AuditLogControlIds.EmailAttachment.EmailFk, null, Row.emailFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.EmailAttachment.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.EmailAttachment.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
            }
            // if row is null then the row has been scheduled for deletion or deleted
            else if (Row == null || hardDelete)
            {
                // Every snapshot field is logged even when empty, recording what was removed.
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.id), AuditLogControlIds.EmailAttachment.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.attachment), AuditLogControlIds.EmailAttachment.Attachment, originalRow.attachment, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.created), AuditLogControlIds.EmailAttachment.Created, originalRow.created, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.emailFk), AuditLogControlIds.EmailAttachment.EmailFk, originalRow.emailFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.isDeleted), AuditLogControlIds.EmailAttachment.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.modSyncState), AuditLogControlIds.EmailAttachment.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
            }
            // else the existing row has been changed
            else
            {
                // logAll is false, so an update that only changes attachment produces just that
                // one item.
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.id), AuditLogControlIds.EmailAttachment.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.attachment), AuditLogControlIds.EmailAttachment.Attachment, originalRow.attachment, Row.attachment, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.created), AuditLogControlIds.EmailAttachment.Created, originalRow.created, Row.created, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.emailFk), AuditLogControlIds.EmailAttachment.EmailFk, originalRow.emailFk, Row.emailFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.isDeleted), AuditLogControlIds.EmailAttachment.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, nameof(EmailAttachment_rowdata.modSyncState), AuditLogControlIds.EmailAttachment.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Converts both values to invariant-culture strings with null as an empty string, and adds
        /// an item when logAll is set or the texts differ.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            // Text comparison treats null and "" as equal, so attachment going from null to ""
            // yields no item on an update.
            if (logAll || oldValueStr != newValueStr)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(item);
            }
        }

        /// <summary>
        /// Formats Guid values with Guid.ToString, a missing value becoming an empty string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueStr = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueStr = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueStr != newValueStr)
            {
                // Also hands the new Guid itself to the log item, where the object overload passes
                // null.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(item);
            }
        }
    }
}
