/*
 * Wraps one stored authentication certificate row as an editable domain object with audited
 * changes. Static finders get rows from Database.Instance and pass each to Load, which keeps a
 * cloned snapshot of the row. CreateNew builds an unsaved object that has no snapshot. Property
 * setters edit the live row. Save and Delete first compare the live row with the snapshot to build
 * audit entries for AuditLog, and only then write to the database. After a successful Save the
 * snapshot is taken again, so the next Save audits only the edits made since.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class AuthenticationCertificate : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The live row that every property reads and writes. Load and CreateNew always set it, and
        /// the getters dereference it without a null check.
        /// </summary>
        private AuthenticationCertificate_rowdata row;
        /// <summary>
        /// The row as it was last loaded or saved. It is the "before" side of audit diffs and of
        /// IsDirty, and it is null while the object is new.
        /// </summary>
        private AuthenticationCertificate_rowdata originalRow;

        public string ClientCode
        {
            get => Row.clientCode;
            set => Row.clientCode = value;
        }

        public Guid AzureClientId
        {
            get => Row.azureClientId;
            set => Row.azureClientId = value;
        }

        public string Thumbprint
        {
            get => Row.thumbprint;
            set => Row.thumbprint = value;
        }

        public string Subject
        {
            get => Row.subject;
            set => Row.subject = value;
        }

        public DateTime IssuedAt
        {
            get => Row.issuedAt;
            set => Row.issuedAt = value;
        }

        public DateTime Expiry
        {
            get => Row.expiry;
            set => Row.expiry = value;
        }

        public byte[] Data
        {
            get => Row.data;
            set => Row.data = value;
        }

        /// <summary>
        /// The row holds the state as a short, and the getter casts that number back. A stored
        /// number with no named member therefore comes back as an unnamed CertificateState value
        /// rather than failing.
        /// </summary>
        public CertificateState State
        {
            get => (CertificateState)Row.state;
            set => Row.state = (short)value;
        }

        /// <summary>
        /// ToUniversalTime leaves a Utc-kind Expiry unchanged and treats Local or Unspecified kinds
        /// as local time, so the result depends on the Kind the stored DateTime comes back with.
        /// The test is strict: a Utc expiry of 12:00 is not expired at exactly 12:00 UTC, but is
        /// one tick later.
        /// </summary>
        public bool IsExpired => Expiry.ToUniversalTime() < DateTime.UtcNow;

        /// <summary>
        /// Holds the audit entries for the current Save or Delete. PopulateAuditItems clears it
        /// first, so entries never carry over from one call to the next.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Private, so instances come only from CreateNew and the Load overloads.
        /// </summary>
        private AuthenticationCertificate() { }

        /// <summary>
        /// Returns null when the database call yields no row, because Load passes null through.
        /// </summary>
        public static AuthenticationCertificate GetActive()
        {
            return Load(Database.Instance.AuthenticationCertificate.GetActive());
        }

        /// <summary>
        /// IsNew is assigned before Row in the initializer, so the Row setter sees a new object and
        /// stores no snapshot. The first Save then audits every field as a creation and inserts
        /// rather than updates.
        /// </summary>
        public static AuthenticationCertificate CreateNew(Guid azureClientId, string clientCode, DateTime issuedAt, DateTime expiry, string subject, string thumbprint, CertificateState state, byte[] data)
        {
            var item = new AuthenticationCertificate()
            {
                IsNew = true,
                Row = new AuthenticationCertificate_rowdata()
                {
                    azureClientId = azureClientId,
                    clientCode = clientCode,
                    data = data,
                    expiry = expiry,
                    issuedAt = issuedAt,
                    state = (short)state,
                    subject = subject,
                    thumbprint = thumbprint,
                }
            };

            return item;
        }

        /// <summary>
        /// ToArray runs the query and loads every row at once, so the returned list does not follow
        /// later database changes. No rows gives an empty array.
        /// </summary>
        public static IReadOnlyList<AuthenticationCertificate> GetCurrent() =>
            Database.Instance.AuthenticationCertificate.GetCurrent()
                .Select(Load)
                .ToArray();

        /// <summary>
        /// Works like GetCurrent, but takes its rows from the database layer's state query. An
        /// empty result gives an empty array, not null.
        /// </summary>
        public static IReadOnlyList<AuthenticationCertificate> GetByState(CertificateState state) =>
            Database.Instance.AuthenticationCertificate.GetByState(state)
                .Select(Load)
                .ToArray();
        #region Generic Domain Methods

        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.AuthenticationCertificate; }
        }

        public AuthenticationCertificate_rowdata Row
        {
            get
            {
                return row;
            }
            // On a loaded object, the row is cloned with Clone(false) as the audit baseline, so
            // later edits to the live row show up as differences. For a new object or a null row
            // the baseline is cleared, which makes the next audit a creation. Because of this
            // check, IsNew must be assigned before Row whenever both are set.
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }

        /// <summary>
        /// Taken from the row's serverChangeDate as Unix-epoch ticks. The same stored row always
        /// gives the same number, and any change to that date gives a different one.
        /// </summary>
        public long Version
        {
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// True from CreateNew until the first insert returns; Load leaves it false. Save uses it
        /// to choose between insert and update.
        /// </summary>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object always counts as dirty. Otherwise the answer rests on how the row type's
        /// Equals compares the live row with the snapshot.
        /// </summary>
        public bool IsDirty
        {
            get { return IsNew || !row.Equals(originalRow); }
        }


        /// <summary>
        /// Guid.Empty marks an id that has not been assigned.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Returns null when select finds no row for the id.
        /// </summary>
        public static AuthenticationCertificate Load(Guid id)
        {
            return Load(Database.Instance.AuthenticationCertificate.select(id));
        }

        /// <summary>
        /// Assigning Row here takes the snapshot, because IsNew is still false on a fresh instance.
        /// </summary>
        public static AuthenticationCertificate Load(AuthenticationCertificate_rowdata row)
        {
            if (row == null)
                return null;
            AuthenticationCertificate item = new AuthenticationCertificate();
            item.Row = row;
            return item;
        }

        /// <summary>
        /// Auditing must run before originalRow is refreshed at the end, since it diffs against the
        /// snapshot from before this save. With logChanges false, no entries are built at all.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems();

                // An empty list means there is nothing to log. One case is an update where no
                // field's text changed.
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                // If insert throws, the exception reaches the caller and IsNew stays true, so a
                // later Save tries the insert again. Audit entries already written above remain in
                // the log.
                try
                {
                    Database.Instance.AuthenticationCertificate.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
                Database.Instance.AuthenticationCertificate.update(Row);
            // Sets the baseline to what was just written, so the next audit diffs only edits made
            // after this point.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Always writes audit entries.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// With logChanges true, a soft delete sets isDeleted on the live row before auditing, so
        /// the diff records it going from False to True. The database delete call runs with the
        /// hardDelete flag in every case.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete) row.isDeleted = true;

                PopulateAuditItems(hardDelete);

                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            Database.Instance.AuthenticationCertificate.delete(Row.id, hardDelete);
        }

        /// <summary>
        /// Builds entries in one of three shapes. With no snapshot, every field is logged with an
        /// empty old value, as a creation. With no live row or on a hard delete, every field is
        /// logged with an empty new value. Otherwise a field is logged only when its text changed:
        /// state going from 1 to 2 gives a single entry with old "1" and new "2".
        /// </summary>
        private void PopulateAuditItems(bool hardDelete = false)
        {
            // The user comes from the ambient AuditContext, with the current claims principal as
            // the fallback.
            var user = DataAccess.Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            // There is nothing to compare, and the cleared list tells the caller to skip logging.
            if (Row == null && originalRow == null) return;

            var auditLogActionId = DataAccess.Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
            var loggingType = AuditLog.GetLoggingType(LoggingType);
            // Past the check above, at least one of the rows is non-null, so this always yields an
            // id.
            var objectId = Row?.id ?? originalRow.id;

            if (originalRow == null)
            {
                // The id and azureClientId calls bind to the Guid? overload, because a Guid
                // converts better to Guid? than to object. The other fields go to the object
                // overload.
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.clientCode), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.ClientCode, null, Row.clientCode, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.azureClientId), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.AzureClientId, null, Row.azureClientId, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.thumbprint), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Thumbprint, null, Row.thumbprint, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.subject), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Subject, null, Row.subject, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.issuedAt), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.IssuedAt, null, Row.issuedAt, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.expiry), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Expiry, null, Row.expiry, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.state), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.State, null, Row.state, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.data), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Data, null, Row.data, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.isDeleted), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                return;
            }

            if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.id), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.clientCode), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.ClientCode, originalRow.clientCode, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.azureClientId), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.AzureClientId, originalRow.azureClientId, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.thumbprint), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Thumbprint, originalRow.thumbprint, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.subject), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Subject, originalRow.subject, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.issuedAt), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.IssuedAt, originalRow.issuedAt, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.expiry), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Expiry, originalRow.expiry, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.state), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.State, originalRow.state, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.data), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Data, originalRow.data, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.modSyncState), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.isDeleted), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                return;
            }

            // logAll is false here, so each call adds an entry only when the invariant-culture
            // text of the old and new values differs.
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.id), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Id, originalRow.id, Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.clientCode), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.ClientCode, originalRow.clientCode, Row.clientCode, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.azureClientId), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.AzureClientId, originalRow.azureClientId, Row.azureClientId, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.thumbprint), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Thumbprint, originalRow.thumbprint, Row.thumbprint, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.subject), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Subject, originalRow.subject, Row.subject, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.issuedAt), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.IssuedAt, originalRow.issuedAt, Row.issuedAt, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.expiry), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Expiry, originalRow.expiry, Row.expiry, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.state), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.State, originalRow.state, Row.state, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.data), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.Data, originalRow.data, Row.data, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.modSyncState), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.isDeleted), Silhouette.AuditLog.AuditLogControlIds.AuthenticationCertificate.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
        }

        /// <summary>
        /// Values become text with the invariant culture, so numbers and dates compare and record
        /// the same way under any thread culture. Null becomes an empty string, so a null and an
        /// empty string count as equal. The LogItems Guid argument is null here, unlike in the
        /// Guid? overload.
        /// </summary>
        private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default)
        {
            string oldVal = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newVal = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldVal != newVal)
            {
                var ali = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), default(Guid?), auditLogActionId);

                auditItems.Add(ali);
            }
        }

        /// <summary>
        /// Guid.ToString() gives the default hyphenated form. The new Guid value is also passed to
        /// LogItems unchanged.
        /// </summary>
        private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default)
        {
            string oldVal = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newVal = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldVal != newVal)
            {
                var ali = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);

                auditItems.Add(ali);
            }
        }


        #endregion
    }
}
