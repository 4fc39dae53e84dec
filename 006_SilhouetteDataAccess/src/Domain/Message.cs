/*
 * Wraps one message database row for loading, creating, saving and deleting, and records audit
 * entries for its changes. The object keeps the live row and a clone of it, originalRow, taken
 * when the row was loaded or last saved. IsDirty compares the two, and PopulateAuditItems compares
 * them field by field. The static query methods call the Database singleton and wrap each returned
 * row through Load(row). Save and Delete first build and send audit entries when asked to, and
 * only then write to the database. Save then takes a new snapshot, so later edits are compared
 * against what was just written.
 */
using System;
using System.Globalization;
using System.Linq;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using Silhouette.Common.Util;
using System.Collections.Generic;
using System.Security.Claims;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// This class represents a message. 
    /// </summary>
    public class Message : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Holds the entries built by the latest PopulateAuditItems call. That method clears it
        /// first, so entries from one save or delete are never sent again with the next.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region Member variables
        private Message_rowdata row = null;
        /// <summary>
        /// Snapshot of the row as it was loaded or last saved. It is null while the message is new,
        /// and PopulateAuditItems treats a null snapshot as a creation, logging every field with an
        /// empty old value.
        /// </summary>
        private Message_rowdata originalRow = null;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique id of the message
        /// </summary>
        public String MessageId => row.messageId;

        public Guid? AssessmentId => row.assessmentFk;
        public Guid PatientId => row.patientFk;
        public bool IsDeleted => row.isDeleted;
        public DateTimeOffset Created => row.creationDate;
        public string Summary
        {
            get => row.summary;
            set => row.summary = value;
        }

        public Guid AssessmentTypeVersionId => Row.assessmentTypeVersionFk;

        public DataTypes.MessageStatus Status
        {
            // The stored int is cast to the enum without a range check, so an unknown number comes
            // back as an unnamed enum value.
            get => (DataTypes.MessageStatus)row.state;
            set => row.state = (int) value;
        }

        /// <summary>
        /// User who has opened the message
        /// </summary>
        public Guid? ViewedUserId
        { 
            get => row.viewedUserFk;
            set => row.viewedUserFk = value;
        }

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.Message;

        public Message_rowdata Row
        {
            get => row;
            // The setter decides whether to snapshot by reading IsNew, so IsNew must already be
            // set when Row is assigned. CreateNew sets IsNew = true first, which leaves
            // originalRow null. Load leaves IsNew false, so a clone is taken. Assigning null also
            // clears the snapshot.
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                    return;
                }
                originalRow = null;
            }
        }

        /// <summary>
        /// The server change date is converted to Unix-time ticks, so a later server change gives a
        /// larger version number.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new message always counts as dirty. Otherwise the result depends on how
        /// Message_rowdata defines Equals against the snapshot clone.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        #endregion

        #region Collections

        /// <summary>
        /// Fetch a set of messages for a given patient
        /// </summary>
        /// <param name="patientId">patient Id</param>
        /// <returns>A list of messages </returns>
        public static List<Message> SelectByPatientId(Guid patientId, DataTypes.MessageStatus status, DataTypes.MessageSortField sortField, 
            DataTypes.SortDirection sortDirection, int offset, int fetch)
        {
            // offset and fetch are passed straight to the query for paging. Select(Load) resolves
            // to the Load(Message_rowdata) overload, so each row becomes a snapshotted, non-new
            // Message.
            return Database.Instance.Message.SelectByPatient(patientId, status, sortField, sortDirection, offset, fetch)
                .Select(Load).ToList();
        }
        /// <summary>
        /// Count the number of messages with a given status for a patient 
        /// </summary>
        /// <param name="patientId">patient Id</param>
        /// <returns>Count of messages with the given status for a given patient</returns>
        public static int CountForPatient(Guid patientId, DataTypes.MessageStatus status)
        {
            return Database.Instance.Message.CountForPatient(patientId, status);
        }
        #endregion

        #region User Actions
        /// <summary>
        /// Check if the message id is already used in the database
        /// </summary>
        /// <param name="messageId">Unique message Id</param>
        /// <returns>true if the message Id is already present in the database</returns>
        public static bool IsMessageIdPresent(string messageId)
        {
            return Database.Instance.Message.IsMessageIdPresent(messageId);
        }
        /// <summary>
        /// Builds an unsaved message whose row is filled from the arguments. creationDate falls
        /// back to SystemTime.UtcNow() when null. state is stored as the raw int behind Status, and
        /// 0 is the default.
        /// </summary>
        public static Message CreateNew(string messageId, Guid patientId, Guid? assessmentId, string summary,
            Guid assessmentTypeVersionId, Guid? viewedUserId = null, DateTime? creationDate = null, int state = 0, bool isDeleted = false)
        {
            Message message = new Message { IsNew = true };

            var row = new Message_rowdata();
            row.messageId = messageId;
            row.patientFk = patientId;
            row.assessmentFk = assessmentId;
            row.summary = summary;
            row.assessmentTypeVersionFk = assessmentTypeVersionId; 
            row.creationDate = creationDate ?? SystemTime.UtcNow();
            row.state = state;
            row.viewedUserFk = viewedUserId;
            row.isDeleted = isDeleted;
            // Assigned after IsNew = true in the initializer, so no snapshot is taken and the
            // first Save logs every field as added.
            message.Row = row;

            return message;
        } 

        /// <summary>
        /// Load message by Id
        /// </summary>
        public static Message Load(Guid id, bool includeDeleted)
        {
            // The includeDeleted flag goes to the select. If no row is found, null is passed on to
            // Load(row), which returns null.
            return Load(Database.Instance.Message.select(id, includeDeleted));
        }

        public static Message Load(Guid id)
        {
            return Load(Database.Instance.Message.select(id));
        }

        public static Message Load(Message_rowdata row)
        {
            // A missing row gives null, not an empty Message, so callers of every Load overload
            // must check for null.
            if (row == null)
            {
                return null;
            }

            var message = new Message();
            message.Row = row;
            return message;
        }

        public static bool IsUndefinedId(Guid id)
        {
            // True only for Guid.Empty.
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Audit entries are built and sent before the insert or update runs, so they are logged
        /// even if the database write then throws. When logChanges is false, nothing is recorded.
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
                Database.Instance.Message.insert(Row);
                // IsNew is cleared only after insert returns, so a failed insert leaves the object
                // still new.
                IsNew = false;
            }
            else
            {
                Database.Instance.Message.update(Row);
            }

            // Refreshing the snapshot makes IsDirty false and makes the next Save compare against
            // this saved state.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            // This overload always logs the delete.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // For a soft delete, isDeleted is set before the comparison, so the update branch
                // records isDeleted changing from False to True. The flag is set only when logging
                // is on. With logChanges false, the object's isDeleted stays unchanged.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }
                // A hard delete takes the cleared branch and logs every field with an empty new
                // value.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // Only the id and the flag are sent. The local row and snapshot are left as they were.
            Database.Instance.Message.delete(Row.id, hardDelete);
        }
        #endregion

        #region Auditing

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the ambient AuditContext when one exists; otherwise it is
            // derived from ClaimsPrincipal.Current.
            AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipalExtensions.GetAuditLogUser(ClaimsPrincipal.Current);
            auditItems.Clear();
            if (Row == null && originalRow == null)
            {
                return;
            }

            Guid? actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(LoggingType);
            // The live row supplies the id when present, and the snapshot supplies it when the row
            // has been cleared.
            Guid objectId = Row != null ? Row.id : originalRow.id;

            if (originalRow == null)
            {
                // Newly created: log every field as added
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Message.Id, null, Row.id, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "messageId", AuditLogControlIds.Message.MessageId, null, Row.messageId, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "patientFk", AuditLogControlIds.Message.PatientFk, null, Row.patientFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "assessmentFk", AuditLogControlIds.Message.AssessmentFk, null, Row.assessmentFk, true, actionId);
                // The (object) casts select the object overload, which records null as the extra
                // value. Guid and Guid? arguments without a cast select the Guid? overload
                // instead.
                AddAuditItemIfRequired(user, objectId, objectType, "creationDate", AuditLogControlIds.Message.CreationDate, null, (object)Row.creationDate, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "summary", AuditLogControlIds.Message.Summary, null, Row.summary, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "viewedUserFk", AuditLogControlIds.Message.ViewedUserFk, null, Row.viewedUserFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "state", AuditLogControlIds.Message.State, null, (object)Row.state, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.Message.AssessmentTypeVersionFk, null, Row.assessmentTypeVersionFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.Message.ModSyncState, null, (object)Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Message.IsDeleted, null, (object)Row.isDeleted, true, actionId);
                return;
            }

            // Both cases take old values from the snapshot and log all fields, whether or not they
            // differ.
            if (Row == null || hardDelete)
            {
                // Removed: log every field as cleared
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Message.Id, originalRow.id, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "messageId", AuditLogControlIds.Message.MessageId, originalRow.messageId, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "patientFk", AuditLogControlIds.Message.PatientFk, originalRow.patientFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "assessmentFk", AuditLogControlIds.Message.AssessmentFk, originalRow.assessmentFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "creationDate", AuditLogControlIds.Message.CreationDate, (object)originalRow.creationDate, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "summary", AuditLogControlIds.Message.Summary, originalRow.summary, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "viewedUserFk", AuditLogControlIds.Message.ViewedUserFk, originalRow.viewedUserFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "state", AuditLogControlIds.Message.State, (object)originalRow.state, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.Message.AssessmentTypeVersionFk, originalRow.assessmentTypeVersionFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.Message.ModSyncState, (object)originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Message.IsDeleted, (object)originalRow.isDeleted, null, true, actionId);
                return;
            }

            // Updated: log only the fields that changed
            AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Message.Id, originalRow.id, Row.id, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "messageId", AuditLogControlIds.Message.MessageId, originalRow.messageId, Row.messageId, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "patientFk", AuditLogControlIds.Message.PatientFk, originalRow.patientFk, Row.patientFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "assessmentFk", AuditLogControlIds.Message.AssessmentFk, originalRow.assessmentFk, Row.assessmentFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "creationDate", AuditLogControlIds.Message.CreationDate, (object)originalRow.creationDate, (object)Row.creationDate, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "summary", AuditLogControlIds.Message.Summary, originalRow.summary, Row.summary, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "viewedUserFk", AuditLogControlIds.Message.ViewedUserFk, originalRow.viewedUserFk, Row.viewedUserFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "state", AuditLogControlIds.Message.State, (object)originalRow.state, (object)Row.state, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.Message.AssessmentTypeVersionFk, originalRow.assessmentTypeVersionFk, Row.assessmentTypeVersionFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.Message.ModSyncState, (object)originalRow.modSyncState, (object)Row.modSyncState, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Message.IsDeleted, (object)originalRow.isDeleted, (object)Row.isDeleted, false, actionId);
        }

        /// <summary>
        /// Handles any boxed value. The value is formatted with the invariant culture, and null
        /// becomes an empty string, so a bool is logged as "True" or "False". Each entry reads the
        /// NodaTime clock separately, so entries in one batch can carry slightly different
        /// instants.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
            Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldText = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newText = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText,
                    NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId));
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
            Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Uses Guid.ToString() with its default hyphenated format. An absent value becomes an
            // empty string.
            string oldText = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newText = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldText != newText)
            {
                // Unlike the object overload, this one also passes newValue itself to the log
                // entry. In the cleared branch that value is null.
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText,
                    NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId));
            }
        }

        #endregion
    }
}
