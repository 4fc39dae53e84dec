/*
 * Records login attempts by wrapping a LoginAttemptLog_rowdata in a domain object and writing it
 * through Database.Instance.LoginAttemptLog. Log builds a new row stamped with
 * SystemTime.UtcNow(), or with a date the caller supplies, and inserts it without an audit trail.
 * The Row setter keeps a cloned snapshot in originalRow for loaded objects. IsDirty compares the
 * current row with that snapshot, and Save refreshes it after writing. When logging is asked for,
 * Save and Delete first fill the shared auditItems list by comparing Row with originalRow (as an
 * insert, a delete or a field-by-field update), then hand the list to AuditLog.LogChanges before
 * calling the data layer.
 */
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Properties;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Row holds the current values and originalRow the snapshot last loaded or saved. A null
    /// originalRow is what PopulateAuditItems reads as "not yet stored", so it logs every field as
    /// an insert.
    /// </summary>
    public class LoginAttemptLog : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        private LoginAttemptLog_rowdata row;
        private LoginAttemptLog_rowdata originalRow;

        /// <summary>
        /// These numbers are written as integers to Row.reason by CreateNew and cast back in
        /// ReasonString, so rows already stored depend on them staying the same.
        /// </summary>
        public enum Reason
        {
            InvalidUsername = 0,
            InvalidPassword = 1,
            AccountDisabled = 2,
            LDAPUnavailable = 3,
            InsufficientPermission = 4,
            ConflictingClaims = 5,
            Successful = 99
        }

        /// <summary>
        /// Only four reasons map to resource text. LDAPUnavailable, InsufficientPermission,
        /// ConflictingClaims and any stored integer that matches no member fall through to an empty
        /// string.
        /// </summary>
        public string ReasonString
        {
            get
            {
                switch ((Reason)Row.reason)
                {
                    case Reason.InvalidPassword:
                        return Resources.LoginAttemptLogInvalidPassword;

                    case Reason.InvalidUsername:
                        return Resources.LoginAttemptLogInvalidUsername;

                    case Reason.AccountDisabled:
                        return Resources.LoginAttemptLogAccountDisabled;

                    case Reason.Successful:
                        return Resources.LoginAttemptLogSuccessful;
                }

                return string.Empty;
            }
        }

        #region constructors and static methods

        /// <summary>
        /// This is a single buffer reused by every audit. PopulateAuditItems clears it first, so it
        /// only ever holds the entries from the latest Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private LoginAttemptLog()
        {
        }

        /// <summary>
        /// Creates the row, optionally overrides its time, and inserts it in one step. The caller
        /// never gets the object back.
        /// </summary>
        public static void Log(string clientId, Reason reason, string login, Guid? staffUserFk, DateTime? dateOccurred = null)
        {
            var loginAttemptLog = CreateNew(clientId, reason, login, staffUserFk);
            loginAttemptLog.Row.clientId = clientId;

            // With no date, the row keeps the UTC time taken in CreateNew. A supplied DateTime is
            // stored as given, with no conversion to UTC.
            if (dateOccurred.HasValue)
            {
                loginAttemptLog.Row.dateOccurred = (DateTime)dateOccurred;
            }

            // Passing false skips PopulateAuditItems, so the attempt is written only to its own
            // table and not to the audit log.
            loginAttemptLog.Save(false);
        }

        private static LoginAttemptLog CreateNew(string clientId, Reason reason, string login, Guid? staffUserFk)
        {
            var loginAttemptLog = new LoginAttemptLog();
            var row = new LoginAttemptLog_rowdata
            {
                clientId = clientId,
                reason = (int)reason,
                staffUserFk = staffUserFk,
                login = login,
                dateOccurred = SystemTime.UtcNow()
            };

            // IsNew has to be set before Row. The Row setter only clones a snapshot when IsNew is
            // false, so this order leaves originalRow null, which keeps IsDirty true and makes an
            // audited Save log an insert.
            loginAttemptLog.IsNew = true;
            loginAttemptLog.Row = row;
            return loginAttemptLog;
        }

        // get all distinct users logged on from time X to time Y
        public static int CountDistinctUserLoginsByClient(string client, Instant from, Instant to)
        {
            // The client and the Instant bounds are passed unchanged to the data layer, which does
            // the whole count.
            return Database.Instance.LoginAttemptLog.CountDistinctUserLoginsByClient(client, from, to);
        }

        #endregion constructors and static methods

        #region IDomainObject Members

        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.LoginAttemptLog; }
        }

        /// <summary>
        /// For a loaded object, assigning a row stores a clone of it as the baseline for IsDirty
        /// and for update audits. A new object, or a null row, gets no baseline.
        /// </summary>
        public LoginAttemptLog_rowdata Row
        {
            get { return row; }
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

        #endregion IDomainObject Members

        #region IVersioned Members

        /// <summary>
        /// The version is taken from serverChangeDate alone, so it changes exactly when that
        /// timestamp changes.
        /// </summary>
        public long Version
        {
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        #endregion IVersioned Members

        #region ISoftDeletableDomainObject Members and INonSoftDeletableDomainObject

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object always counts as dirty. Otherwise the result depends on the row type's
        /// Equals against the snapshot, and a null row would throw here.
        /// </summary>
        public bool IsDirty
        {
            get { return IsNew || !row.Equals(originalRow); }
        }

        /// <summary>
        /// Returns true only for default(Guid).
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(default(Guid));
        }

        public static LoginAttemptLog Load(Guid id)
        {
            // If select finds no row and returns null, Load(row) passes that on as a null result.
            return Load(Database.Instance.LoginAttemptLog.select(id));
        }

        public static LoginAttemptLog Load(LoginAttemptLog_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            // The object is created with IsNew false, so assigning Row takes the snapshot that a
            // later update audit compares against.
            var obj = new LoginAttemptLog();
            obj.Row = row;
            return obj;
        }

        /// <summary>
        /// Audit entries are built from the pre-save difference between Row and originalRow and
        /// sent to AuditLog.LogChanges before the database write. The snapshot is refreshed only
        /// after that write.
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
                try
                {
                    Database.Instance.LoginAttemptLog.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // This is only reached when insert returns. If insert throws, IsNew stays true, so
                // a later Save tries to insert again rather than update.
                IsNew = false;
            }
            else
            {
                Database.Instance.LoginAttemptLog.update(Row);
            }

            // Refreshing the snapshot makes IsDirty false and gives the next audited Save a new
            // baseline, so it logs only later changes.
            originalRow = row.Clone(false);
        }

        public void Delete()
        {
            Delete(true);
        }

        /// <summary>
        /// Audits with hardDelete true, so a loaded object logs every field as removed. An object
        /// never saved has a null originalRow and takes the insert branch instead.
        /// </summary>
        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(true);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // True is passed in the data layer's hard-delete position, which is the same position
            // LookupType uses for its hardDelete argument.
            Database.Instance.LoginAttemptLog.delete(Row.id, true);
        }

        #endregion ISoftDeletableDomainObject Members and INonSoftDeletableDomainObject

        #region Audit Log Methods

        /// <summary>
        /// Rebuilds auditItems from a three-way choice. No snapshot means an insert, a missing row
        /// or a hard delete means a delete, and anything else is an update. For example, an update
        /// that only changes login from "a" to "b" makes eight calls, but only the login call adds
        /// an entry.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the ambient AuditContext when there is one, and otherwise from
            // the current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // The list has already been cleared, so returning here leaves Count at 0 and the
            // callers skip LogChanges.
            if (Row == null && originalRow == null)
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var objType = AuditLog.GetLoggingType(LoggingType);
            // The id comes from the live row when there is one, and otherwise from the snapshot,
            // so a removed row is still logged under its id.
            var objId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null)
            {
                #region insert

                // Insert: logAll is true and oldValue is null, so every field is logged with an
                // empty old value, even when the new value is empty too.
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.id), AuditLogControlIds.LoginAttemptLog.Id, oldValue: null, newValue: Row.id, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.staffUserFk), AuditLogControlIds.LoginAttemptLog.StaffUserFk, oldValue: null, newValue: Row.staffUserFk, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.login), AuditLogControlIds.LoginAttemptLog.Login, oldValue: null, newValue: Row.login, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.dateOccurred), AuditLogControlIds.LoginAttemptLog.DateOccurred, oldValue: null, newValue: Row.dateOccurred, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.reason), AuditLogControlIds.LoginAttemptLog.Reason, oldValue: null, newValue: Row.reason, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.modSyncState), AuditLogControlIds.LoginAttemptLog.ModSyncState, oldValue: null, newValue: Row.modSyncState, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.clientId), AuditLogControlIds.LoginAttemptLog.ClientId, oldValue: null, newValue: Row.clientId, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.provider), AuditLogControlIds.LoginAttemptLog.Provider, oldValue: null, newValue: Row.provider, logAll: true, auditLogActionId: auditLogActionId);

                #endregion insert
            }
            else if (Row == null || hardDelete)
            {
                #region delete

                // Delete: every field is logged with its snapshot value as the old value and an
                // empty new value, whatever Row now holds.
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.id), AuditLogControlIds.LoginAttemptLog.Id, oldValue: originalRow.id, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.staffUserFk), AuditLogControlIds.LoginAttemptLog.StaffUserFk, oldValue: originalRow.staffUserFk, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.login), AuditLogControlIds.LoginAttemptLog.Login, oldValue: originalRow.login, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.dateOccurred), AuditLogControlIds.LoginAttemptLog.DateOccurred, oldValue: originalRow.dateOccurred, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.reason), AuditLogControlIds.LoginAttemptLog.Reason, oldValue: originalRow.reason, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.modSyncState), AuditLogControlIds.LoginAttemptLog.ModSyncState, oldValue: originalRow.modSyncState, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.clientId), AuditLogControlIds.LoginAttemptLog.ClientId, oldValue: originalRow.clientId, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.provider), AuditLogControlIds.LoginAttemptLog.Provider, oldValue: originalRow.provider, newValue: null, logAll: true, auditLogActionId: auditLogActionId);

                #endregion delete
            }
            else
            {
                #region update

                // Update: logAll is false, so a field is logged only when the string forms of its
                // old and new values differ.
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.id), AuditLogControlIds.LoginAttemptLog.Id, oldValue: originalRow.id, newValue: Row.id, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.staffUserFk), AuditLogControlIds.LoginAttemptLog.StaffUserFk, oldValue: originalRow.staffUserFk, newValue: Row.staffUserFk, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.login), AuditLogControlIds.LoginAttemptLog.Login, oldValue: originalRow.login, newValue: Row.login, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.dateOccurred), AuditLogControlIds.LoginAttemptLog.DateOccurred, oldValue: originalRow.dateOccurred, newValue: Row.dateOccurred, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.reason), AuditLogControlIds.LoginAttemptLog.Reason, oldValue: originalRow.reason, newValue: Row.reason, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.modSyncState), AuditLogControlIds.LoginAttemptLog.ModSyncState, oldValue: originalRow.modSyncState, newValue: Row.modSyncState, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.clientId), AuditLogControlIds.LoginAttemptLog.ClientId, oldValue: originalRow.clientId, newValue: Row.clientId, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.provider), AuditLogControlIds.LoginAttemptLog.Provider, oldValue: originalRow.provider, newValue: Row.provider, logAll: false, auditLogActionId: auditLogActionId);

                #endregion update
            }
        }

        /// <summary>
        /// Values are turned into invariant-culture strings, with null becoming an empty string.
        /// This means null and "" compare equal and are not logged as a change. DateTime and int
        /// values are formatted the same way whatever the server's locale.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldVal = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newVal = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldVal != newVal)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Calls whose values are Guid or Guid? choose this overload over the object one. Unlike
        /// the object overload, it also passes the new Guid itself to the log item alongside its
        /// string form.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guid.ToString() uses a fixed format that does not depend on culture, so equal ids
            // always produce equal strings.
            var oldVal = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newVal = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldVal != newVal)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        #endregion Audit Log Methods
    }
}
