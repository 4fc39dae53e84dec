/*
 * Wraps one staff user database row as an editable domain object, with static finders that read
 * rows through Database.Instance.StaffUser and pass each through Load, which snapshots the row and
 * attaches the user's settings. Property setters edit the live row. Save compares the live row
 * with the snapshot to stamp change dates, turns a NewPassword into a hashed password record,
 * applies any requested forced-change flag, checks the login, writes audit items and then inserts
 * or updates. The snapshot is retaken after each save, so IsDirty and later audit diffs measure
 * only changes since then. The password record is loaded lazily and written after the user row.
 */
namespace Silhouette.DataAccess.Domain
{
using Silhouette.AuditLog;
    using Framework;
    using Interfaces;
    using NodaTime;
    using RowClasses;
    using Silhouette.Security.Cryptography;
    using Shared;
    using Shared.Security;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;
    using System.Text;
    using Audit;

    /// <summary>
    /// Class for manipulating StaffUser domain objects
    /// </summary>
    public class StaffUser : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        #region Properties

        /// <summary>
        /// Reused buffer of audit entries: PopulateAuditItems clears and refills it on each Save or
        /// Delete that logs, so it holds only the latest set.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        /// <summary>
        /// Lazily loaded by CurrentStaffUserPassword, or created by BeforeSave when a first
        /// password is set; AfterSave writes it when dirty.
        /// </summary>
        private StaffUserPassword currentStaffUserPassword;

        /// <summary>
        /// How many earlier passwords a new password may not repeat.
        /// </summary>
        private const int PasswordHistoryCount = 5;

        /// <summary>
        /// Cache behind StaffUserPasswordHistoryList; null until first read, then kept for the life
        /// of this object.
        /// </summary>
        private IReadOnlyList<PasswordHistory> staffUserPasswordHistoryList;

        /// <summary>
        /// The requested value of the user's password change at next login flag.
        /// </summary>
        /// <remarks>
        /// The actual value should not matter. Normally any call to <see cref="SetForcePasswordChangeOnNextLoginStatus"/>
        /// should update the value.
        /// </remarks>
        private bool forcePasswordChangeOnNextLogin;

        /// <summary>
        /// Indicates that the forcePasswordChangeOnNextLogin value has been changed.
        /// </summary>
        /// <remarks>
        /// This value will only be set to true in a call to <see cref="SetForcePasswordChangeOnNextLoginStatus"/>
        /// </remarks>
        private bool forcePasswordChangeOnNextLoginHasBeenModified;
        /// <summary>
        /// Only the static factory and load methods create instances, so every object gets its row
        /// through the Row setter.
        /// </summary>
        private StaffUser()
        {
        }

        /// <summary>
        /// The live row that properties read and write.
        /// </summary>
        private StaffUser_rowdata row;
        /// <summary>
        /// Snapshot of the row as loaded or last saved, and null for a new user. IsDirty,
        /// BeforeSave and PopulateAuditItems compare the live row against it.
        /// </summary>
        private StaffUser_rowdata originalRow;

        /// <summary>
        /// Required name fields (UserName, LastName, FirstName) reject null with
        /// ArgumentNullException and store the trimmed value, so "  jdoe " is kept as "jdoe".
        /// </summary>
        public string UserName
        {
            get => Row.login;
            set => Row.login = value?.Trim() ?? throw new ArgumentNullException("UserName");
        }

        public string LastName
        {
            get => Row.lastName;
            set => Row.lastName = value?.Trim() ?? throw new ArgumentNullException("LastName");
        }

        public string FirstName
        {
            get => Row.firstName;
            set => Row.firstName = value?.Trim() ?? throw new ArgumentNullException("FirstName");
        }

        /// <summary>
        /// Optional text fields store an empty string when given null, after trimming; BeforeSave
        /// later turns an empty middle name into null.
        /// </summary>
        public string MiddleName
        {
            get => Row.middleName;
            set => Row.middleName = value?.Trim() ?? string.Empty;
        }

        public string MedicalCredentials
        {
            get => Row.medicalCredentials;
            set => Row.medicalCredentials = value?.Trim() ?? string.Empty;
        }

        public string PhoneNumber
        {
            get => Row.phone;
            set => Row.phone = value?.Trim() ?? string.Empty;
        }

        public string Email
        {
            get => Row.email;
            set => Row.email = value?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// The values of this property will be updated when a new staff user is signed in.
        /// </summary>
        public StaffUserSettings Settings { get; set; }

        /// <summary>
        /// Read-only here; the soft-delete path of Delete sets it on the row.
        /// </summary>
        public bool IsDeleted => Row.isDeleted;

        /// <summary>
        /// Gets a value containing the date and time that this user account last changed.
        /// </summary>
        public Instant ServerChangeDate => Row.serverChangeDate;

        /// <summary>
        /// A user is local exactly when no external authentication provider is set; IsExternalUser
        /// is its complement.
        /// </summary>
        public bool IsLocalUser => !ExternalAuthenticationProviderId.HasValue;

        /// <summary>
        /// Setting a provider id makes the user external, which stops CurrentStaffUserPassword from
        /// loading a password record.
        /// </summary>
        public Guid? ExternalAuthenticationProviderId
        {
            get => Row.externalAuthenticationProviderFk;
            set => Row.externalAuthenticationProviderFk = value;
        }

        /// <summary>
        /// Provides access to the underlying UserType.
        /// </summary>
        public UserType Type
        {
            // Stored as a short on the row and cast to and from the UserType enum, so the enum
            // values must fit in a short.
            get => (UserType)row.type;
            set => row.type = (short)value;
        }

        public StaffUserStatus Status
        {
            // Stored as an int; CreateNew and LockUser also write this field straight to the row.
            get => (StaffUserStatus)Row.status;
            set => Row.status = (int)value;
        }

        /// <summary>
        /// Gets the current <see cref="StaffUserPassword"/> for the user.
        /// </summary>
        public StaffUserPassword CurrentStaffUserPassword
        {
            get
            {
                // External users never load a password record. For a local user the lookup is
                // cached once it finds a record; if none exists the getter returns null and
                // queries again on the next access.
                if (currentStaffUserPassword == null && !ExternalAuthenticationProviderId.HasValue)
                {
                    currentStaffUserPassword = StaffUserPassword.GetByStaffUserId(Id);
                }

                return currentStaffUserPassword;
            }
        }

        /// <summary>
        /// Plain text to be hashed on the next Save; BeforeSave consumes it and sets it back to
        /// null, so a second Save does not hash it again.
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// Gets a value indicating whether the user must change their password on the next login.
        /// </summary>
        public bool ForcePasswordChange => CurrentStaffUserPassword?.RequirePasswordChange ?? false;

        public bool IsExternalUser => ExternalAuthenticationProviderId.HasValue;

        /// <summary>
        /// The user's credentials in the token service, which keys a local user's password by the
        /// staff user id (as SetPassword does). An external user signs in elsewhere and has none.
        /// </summary>
        public Guid? PortalCredentialsId => IsLocalUser ? Id : (Guid?)null;

        /// <summary>
        /// An enabled account whose password has been expired (a change is forced at next login),
        /// so the user may set a new password without giving the old one.
        /// </summary>
        public bool ActiveAccountExpired => Status == StaffUserStatus.Enabled && ForcePasswordChange;

        /// <summary>
        /// The user's five most recent passwords, the current one included, newest first; read once
        /// per loaded user.
        /// </summary>
        public IReadOnlyList<PasswordHistory> StaffUserPasswordHistoryList =>
            staffUserPasswordHistoryList ?? (staffUserPasswordHistoryList = PasswordHistory.SelectMostRecent(Id, PasswordHistoryCount));

        /// <summary>
        /// The fiducial type the user last chose, kept in the user's settings.
        /// </summary>
        public Guid? PreferredFiducialTypeId
        {
            // The getter gives null when no settings are attached; the setter writes straight into
            // Settings, which CreateNew and every load path attach.
            get => Settings?.DefaultFiducialTypeFk;
            set => Settings.DefaultFiducialTypeFk = value;
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Sets the user's RequirePasswordChange status at next login.
        /// </summary>
        /// <param name="enabled">
        /// When <see langword="true"/> the user's <see cref="StaffUserPassword"/> will require a change on the next
        /// login.
        /// </param>
        public void SetForcePasswordChangeOnNextLoginStatus(bool enabled)
        {
            // The requested value is always stored, but it is only marked as changed when it
            // differs from the current password's flag. Example: the flag is already true and true
            // is requested, so nothing is marked and Save leaves the record alone. With no
            // password record the comparison is against null and always counts as a change, though
            // BeforeSave applies it only once a record exists.
            this.forcePasswordChangeOnNextLogin = enabled;
            if (enabled != CurrentStaffUserPassword?.RequirePasswordChange)
            {
                this.forcePasswordChangeOnNextLoginHasBeenModified = true;
            }
        }

        /// <summary>
        /// Builds "First Last" and optionally appends ", Credentials", skipping empty parts; the
        /// final Trim drops the leading space left when only a last name exists. Example: Ann, Lee
        /// and RN with credentials requested give "Ann Lee, RN"; an empty first name gives "Lee".
        /// </summary>
        public string GetName(bool includeMedicalCredentials = false)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(FirstName))
            {
                sb.Append(FirstName);
            }

            if (!string.IsNullOrEmpty(LastName))
            {
                sb.Append(' ');
                sb.Append(LastName);
            }

            if (includeMedicalCredentials && !string.IsNullOrEmpty(MedicalCredentials))
            {
                sb.Append(", ");
                sb.Append(MedicalCredentials);
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Load the settings for the staff user
        /// </summary>
        private void LoadStaffUserSettings()
        {
            // Falls back to a fresh settings object for this id when the user has none, so
            // Settings is set after every load.
            var settings = StaffUserSettings.SelectByUserId(Id);

            if (settings == null)
            {
                settings = StaffUserSettings.CreateNew(Id);
            }

            Settings = settings;
        }
        #endregion

        /// <summary>
        /// Builds an unsaved user with the given names and Enabled status. The names are stored
        /// untrimmed until BeforeSave trims them. IsNew is set before Row so the setter keeps no
        /// snapshot. The login is not set here and must be assigned before Save, whose trim and
        /// empty-login check read it.
        /// </summary>
        public static StaffUser CreateNew(string firstName, string lastName)
        {
            StaffUser obj = new StaffUser();
            StaffUser_rowdata row = new StaffUser_rowdata();
            row.firstName = firstName;
            row.lastName = lastName;
            row.status = (int)StaffUserStatus.Enabled;

            obj.IsNew = true;
            obj.Row = row;

            obj.Settings = StaffUserSettings.CreateNew(obj.Id);

            return obj;
        }

        /// <summary>
        /// Returns null when no row matches; otherwise snapshots the row and attaches settings
        /// through AfterLoad, as the row-based Load does.
        /// </summary>
        public static StaffUser Load(Guid staffUserId, bool includeDeleted)
        {
            StaffUser_rowdata sud = Database.Instance.StaffUser.select(staffUserId, includeDeleted);

            if (sud == null)
            {
                return null;
            }

            StaffUser su = new StaffUser();

            su.Row = sud;

            AfterLoad(su);

            return su;
        }

        /// <summary>
        /// A null login is rejected, but a login matching no row and one matching more than one row
        /// both return null, so callers get a user only for a unique match.
        /// </summary>
        public static StaffUser LoadByLogin(string login)
        {
            if (login == null)
            {
                throw new ArgumentException("Login should not be null.", nameof(login));
            }

            List<StaffUser_rowdata> sudList = Database.Instance.StaffUser.SelectByLogin(login);

            if (sudList.Count == 0)
            {
                return null;
            }
            if (sudList.Count == 1)
            {
                return Load(sudList.First());
            }

            return null;
        }

        public static StaffUser LoadByEmailAddress(string emailAddress)
        {
            if (emailAddress == null) throw new ArgumentNullException(nameof(emailAddress));

            // The row-based Load returns null when the lookup finds no row.
            return Load(Database.Instance.StaffUser.SelectByEmailAddress(emailAddress));
        }

        /// <summary>
        /// When the user logs in, we need to lock the user if the expiration date has passed.
        /// </summary>
        /// <param name="staffUserId">The id of the staff user to lock.</param>
        public static void LockUser(Guid staffUserId)
        {
            // Loads with the default lookup, sets Locked directly on the row and saves without
            // audit logging; BeforeSave sees the status change and stamps statusChangeDate. An
            // unknown id throws ArgumentException.
            StaffUser staffUser = Load(staffUserId);
            if (staffUser == null)
            {
                throw new ArgumentException("Invalid staff user id");
            }
            staffUser.row.status = (int)StaffUserStatus.Locked;
            staffUser.Save(false);
        }

        /// <summary>
        /// Counts come straight from the database layer; no users are loaded.
        /// </summary>
        public static int CountByRole(Guid roleId)
        {
            return Database.Instance.StaffUser.CountByRole(roleId);
        }

        internal static int CountByAccessGroup(Guid accessGroupId)
        {
            return Database.Instance.StaffUserAccessGroup.CountByAccessGroup(accessGroupId);
        }

        /// <summary>
        /// Each row goes through Load, so each user also costs a settings lookup.
        /// </summary>
        public static List<StaffUser> Select(bool includeDeleted)
        {
            return Database.Instance.StaffUser.select(includeDeleted).Select(Load).ToList();
        }

        /// <summary>
        /// Gets a list of all users who are visible to the current user sorted by name.
        /// </summary>
        /// <param name="filter">The text to filter users by.</param>
        /// <param name="statusFilter">
        /// An <see cref="StaffUserStatusFilter"/> value used to filter the results by the user status.
        /// </param>
        /// <param name="groupFilter">The id group to filter users by.</param>
        /// <param name="accessGroupId">
        /// The id of an access group to filter users by. When <see langword="null"/> this parameter is ignored.
        /// </param>
        /// <param name="emailRecipientGroupId">
        /// The id of an email recipient group to filter users by. When <see langword="null"/> this parameter is
        /// ignored.
        /// </param>
        /// <param name="includeHomeUsers">
        /// When <see langword="true"/> the return value may contain home users; otherwise the return value only contains
        /// staff users.
        /// </param>
        public static List<StaffUserDetails> SelectAllVisibleToCurrentUser(
            string filter,
            StaffUserStatusFilter statusFilter,
            Guid? groupFilter,
            Guid? accessGroupId,
            QueryParameter<Guid> emailRecipientGroupId,
            bool includeHomeUsers,
            bool isConnect,
            int fetch,
            int offset,
            out int rowCount)
        {
            return Database.Instance.StaffUser.SelectAllVisibleToCurrentUser(
                filter,
                statusFilter,
                groupFilter,
                accessGroupId,
                emailRecipientGroupId,
                includeHomeUsers,
                isConnect,
                fetch,
                offset,
                out rowCount);
        }

        /// <summary>
        /// Gets a collection of staff user ids that are in a specified email recipient group
        /// </summary>
        /// <param name="recipientGroupId">The email recipient group id.</param>
        /// <param name="offset">The number of rows of data to skip or null. The default value is 0.</param>
        /// <param name="fetch">
        /// The number of records to fetch or null. The default value is the maximum number of records for a single
        /// page.
        /// </param>
        /// <returns>A list of staff users.</returns>
        /// <remarks>
        /// Deleted users are never returned from this method, and users in the <see cref="StaffUserStatus.Disabled"/>
        /// state are not included either.
        /// </remarks>
        public static IReadOnlyList<StaffUser> SelectByRecipientGroup(
            Guid recipientGroupId,
            int? offset = null,
            int? fetch = null)
        {
            // Materialised to an array so the rows are enumerated once, each becoming a full user
            // with settings attached.
            return Database.Instance.StaffUser.SelectByEmailRecipientGroup(recipientGroupId, offset, fetch)
                .Select(StaffUser.Load)
                .ToArray();
        }

        public static List<StaffUser> SearchHomeUsers(
            string nameQuery,
            Guid? roleId,
            Guid? destinationPatientId,
            int fetch,
            int offset,
            out int rowCount)
        {
            var rowData = Database.Instance.StaffUser.SearchHomeUsers(
                nameQuery,
                roleId,
                destinationPatientId,
                fetch,
                offset,
                out rowCount);
            // Rows become full StaffUser objects; rowCount is filled by the database call, not by
            // counting this page.
            return rowData.Select(StaffUser.Load).ToList();
        }

        public static IList<StaffUser> GetInactiveExternalUsers(int inactiveDayCount)
        {
            // Each returned row is loaded into a full user, settings included.
            return Database.Instance.StaffUser.SearchInactiveExternalUsers(inactiveDayCount).Select(StaffUser.Load).ToList();
        }

        public static IList<StaffUser> GetWithInvalidGroupTypeData()
        {
            return Database.Instance.StaffUser.SearchWithInvalidGroupTypeData().Select(Load).ToList();
        }

        public static bool HasClinicalAccessToAllUnits(Guid staffUserId)
        {
            return Database.Instance.StaffUser.HasClinicalAccessToAllUnits(staffUserId);
        }

        public static bool HasClinicalAccessToUnit(Guid staffUserId, Guid unitId)
        {
            return Database.Instance.StaffUser.HasClinicalAccessToUnit(staffUserId, unitId);
        }

        /// <summary>
        /// Gets the timestamp from the last row to be updated from database dump
        /// StaffUser table.
        /// </summary>
        /// <returns>A timestamp representing the last time the table was modified.</returns>
        public static Instant? GetMostRecentUpdateTime()
        {
            return Database.Instance.StaffUser.GetMostRecentUpdateTime();
        }

        public static IUserInfo GetUserInfo(Guid staffUserId)
        {
            // Merges all roles of the user into one UserInfo; a user without roles is rejected as
            // an invalid authenticated user.
            List<Role> roles = Role.SelectByUser(staffUserId);

            if (roles.IsNullOrEmpty())
            {
                throw new InvalidAuthenticatedUserException(AuthenticatedUserClaimsError.NoRolesInformation);
            }

            var userInfo = new UserInfo() { Id = staffUserId };
            foreach (var role in roles)
            {
                // Type is overwritten per role, so the last role in the list decides it, while
                // each rights field is ORed so the user gets every right any role grants. Example:
                // rights 0b01 from one role and 0b10 from another give 0b11.
                userInfo.Type = role.Type;
                userInfo.AssessmentRights |= role.AssessmentRights;
                userInfo.ImagingRights |= role.ImagingRights;
                userInfo.OrderRights |= role.OrderRights;
                userInfo.OrganizationRights |= role.OrganizationRights;
                userInfo.PatientRights |= role.PatientRights;
                userInfo.ProductRights |= role.ProductRights;
                userInfo.UnitRights |= role.UnitRights;
                userInfo.UserRights |= role.UserRights;
                userInfo.WoundRights |= role.WoundRights;
            }

            return userInfo;
        }

        public static List<Guid> GetAllowedAssessmentTypes(Guid staffUserId)
        {
            return Database.Instance.StaffUser.GetAllowedAssessmentTypes(staffUserId);
        }

        public static bool CanViewOrders(Guid staffUserId)
        {
            return Database.Instance.StaffUser.CanViewOrders(staffUserId);
        }

        /// <summary>
        /// True from CreateNew until the first insert in Save succeeds.
        /// </summary>
        public bool IsNew { get; protected set; }

        public Guid Id => Row.id;

        public bool IsDirty
        {
            get
            {
                // A new user is always dirty; a loaded one is dirty when the row no longer equals
                // the snapshot by the row type's Equals.
                return IsNew
                    || !row.Equals(originalRow);
            }
        }
        public LoggingType LoggingType => LoggingType.StaffUser;
        public StaffUser_rowdata Row
        {
            get { return row; }
            internal set
            {
                row = value;
                // A snapshot is cloned only for a loaded row; a new or null row leaves originalRow
                // null, which PopulateAuditItems reads as a creation.
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else { originalRow = null; }
            }
        }
        public long Version
        {
            // Derived from serverChangeDate as NodaTime ticks since the Unix epoch, so it changes
            // whenever the server change date does.
            get => Row.serverChangeDate.ToUnixTimeTicks();
        }
        public static bool IsUndefinedId(Guid id)
        {
            // True only for Guid.Empty.
            return id.Equals(Guid.Empty);
        }

        #region DataAccessStandard 
        private static void AfterLoad(StaffUser obj)
        {
            // Runs after the row is set, so the settings lookup uses the loaded id.
            obj.LoadStaffUserSettings();
        }

        public static StaffUser Load(Guid id)
        {
            // Returns null when no row matches, through the row-based Load.
            return Load(Database.Instance.StaffUser.select(id));
        }

        /// <summary>
        /// Shared by every finder: a null row gives null, else the row is snapshotted and settings
        /// are attached.
        /// </summary>
        public static StaffUser Load(StaffUser_rowdata row)
        {
            if (row == null) return null;
            StaffUser obj = new StaffUser();
            obj.Row = row;
            AfterLoad(obj);
            return obj;
        }

        /// <summary>
        /// Prepares the row for writing in a fixed order: password, change dates, forced-change
        /// flag, trimming, then login validation, which throws ApplicationException on an empty or
        /// duplicate login before anything is logged or written.
        /// </summary>
        private void BeforeSave(bool logChanges)
        {
            // Password handling comes first, so a record created here is in place for the
            // forced-change step below.
            if (!string.IsNullOrEmpty(this.NewPassword))
            {
                // Hashed with PasswordVersion.Two. An existing record is updated in place; when
                // none is found a new one is created for this id.
                var hashedPassword = PasswordHelper.Hash(this.NewPassword, PasswordVersion.Two);

                // Make sure the RequirePasswordChange value is copied to the new password if one already exists.
                if (CurrentStaffUserPassword != null)
                {
                    var requirePasswordChange = CurrentStaffUserPassword.RequirePasswordChange;
                    CurrentStaffUserPassword.Password = hashedPassword;
                    CurrentStaffUserPassword.RequirePasswordChange = requirePasswordChange;
                }
                else
                {
                    this.currentStaffUserPassword = StaffUserPassword.Create(this.Id, hashedPassword);
                }

                this.NewPassword = null;
            }

            // IsNew is tested first because originalRow is null for a new user; a status change,
            // such as LockUser setting Locked, stamps statusChangeDate in UTC.
            if (IsNew || this.originalRow.status != this.Row.status)
            {
                this.Row.statusChangeDate = DateTime.UtcNow;
            }

            // Any change to first, middle or last name, email, phone or login stamps
            // detailsChangeDate; medical credentials, type and provider are not part of this
            // check.
            if (IsNew || this.originalRow.firstName != this.Row.firstName ||
                this.originalRow.middleName != this.Row.middleName || this.originalRow.lastName != this.Row.lastName ||
                this.originalRow.email != this.row.email || this.originalRow.phone != this.row.phone ||
                this.originalRow.login != this.row.login)
            {
                this.Row.detailsChangeDate = DateTime.UtcNow;
            }

            // Applied only when a change was marked and a record exists; the marker is cleared
            // only when applied, so a later save with a record still applies it.
            if (this.forcePasswordChangeOnNextLoginHasBeenModified && CurrentStaffUserPassword != null)
            {
                if (forcePasswordChangeOnNextLogin)
                {
                    CurrentStaffUserPassword.RequirePasswordChange = true;
                }
                else if (CurrentStaffUserPassword.RequirePasswordChange)
                {
                    CurrentStaffUserPassword.RequirePasswordChange = false;
                }

                this.forcePasswordChangeOnNextLoginHasBeenModified = false;
            }

            // Trimming again covers values written straight to the row, such as names from
            // CreateNew; login, first name and last name must be non-null here or Trim throws.
            Row.login = Row.login.Trim();
            Row.firstName = Row.firstName.Trim();
            Row.lastName = Row.lastName.Trim();
            Row.middleName = (Row.middleName ?? string.Empty).Trim();

            // An empty middle name is stored as null.
            if (Row.middleName == string.Empty)
            {
                Row.middleName = null;
            }

            // Checked after trimming, so a login of only spaces is rejected.
            if (Row.login.Length == 0)
            {
                throw new ApplicationException("Login cannot be empty");
            }

            // The duplicate-login check runs only for new users and compares case-insensitively,
            // ignoring a row with the same id.
            if (IsNew)
            {
                // Check if this login already exists.
                var loginCheck = Database.Instance.StaffUser.SelectByLogin(Row.login);
                foreach (var user in loginCheck)
                {
                    if (!user.id.Equals(Row.id) && string.Equals(user.login, Row.login, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ApplicationException("Login already exists, change login name.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the user row is written, so a new user's row exists before its password
        /// record is saved.
        /// </summary>
        private void AfterSave(bool logChanges)
        {
            // Records that are absent or unchanged are skipped.
            if (this.CurrentStaffUserPassword?.IsDirty ?? false)
            {
                this.CurrentStaffUserPassword.Save(logChanges);
            }
        }

        public void Save(bool logChanges)
        {
            // BeforeSave runs first, so the audit diff below includes the stamped dates and
            // trimmed values.
            BeforeSave(logChanges);

            if (logChanges)
            {
                // Audit items are built from the snapshot before the row is written: for a new
                // user every field is logged, otherwise only changed ones.
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.StaffUser.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after the insert succeeds, so a failed insert leaves the object
                // new.
                IsNew = false;
            }
            else
            {
                Database.Instance.StaffUser.update(Row);
            }

            // Retaking the snapshot makes IsDirty false and makes the next save's audit compare
            // against these values.
            originalRow = row.Clone(false);

            // The password record is written last; see AfterSave.
            AfterSave(logChanges);
        }

        public void Delete(bool hardDelete)
        {
            // Defaults to audit logging.
            this.Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // For a soft delete, isDeleted is set on the live row first so the audit diff
                // records it changing; a hard delete instead logs every original value as removed.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }

                this.PopulateAuditItems(hardDelete);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The database layer receives only the id and the hard or soft choice.
            Database.Instance.StaffUser.delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The audit user comes from the current audit context when one is set, else from the
            // current claims principal.
            var identity = Audit.AuditContext.Current?.User
                           ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();

            // No row and no snapshot leave nothing to compare, so the cleared list stays empty.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            // Optional action id that ties these entries to a larger audited action.
            var auditLogActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;

            var objectType = AuditLog.GetLoggingType(LoggingType);
            // Taken from the live row when present, else from the snapshot, so entries for a
            // cleared row still carry an id.
            var objectId = this.Row?.id ?? this.originalRow.id;

            // No snapshot means a new user: every field is logged with an empty old value.
            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUser.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "login", AuditLogControlIds.StaffUser.Login, null, this.Row.login, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUser.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUser.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.StaffUser.Status, null, this.Row.status, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "statusChangeDate", AuditLogControlIds.StaffUser.StatusChangeDate, null, this.Row.statusChangeDate, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "email", AuditLogControlIds.StaffUser.Email, null, this.Row.email, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "phone", AuditLogControlIds.StaffUser.Phone, null, this.Row.phone, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "middleName", AuditLogControlIds.StaffUser.MiddleName, null, this.Row.middleName, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "firstName", AuditLogControlIds.StaffUser.FirstName, null, this.Row.firstName, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "lastName", AuditLogControlIds.StaffUser.LastName, null, this.Row.lastName, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "detailsChangeDate", AuditLogControlIds.StaffUser.DetailsChangeDate, null, this.Row.detailsChangeDate, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "externalAuthenticationProviderFk", AuditLogControlIds.StaffUser.ExternalAuthenticationProviderFk, null, this.Row.externalAuthenticationProviderFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "type", AuditLogControlIds.StaffUser.Type, null, this.Row.type, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "medicalCredentials", AuditLogControlIds.StaffUser.MedicalCredentials, null, this.Row.medicalCredentials, true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                // A missing row or a hard delete: every original value is logged with an empty new
                // value.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUser.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "login", AuditLogControlIds.StaffUser.Login, this.originalRow.login, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUser.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUser.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.StaffUser.Status, this.originalRow.status, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "statusChangeDate", AuditLogControlIds.StaffUser.StatusChangeDate, this.originalRow.statusChangeDate, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "email", AuditLogControlIds.StaffUser.Email, this.originalRow.email, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "phone", AuditLogControlIds.StaffUser.Phone, this.originalRow.phone, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "middleName", AuditLogControlIds.StaffUser.MiddleName, this.originalRow.middleName, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "firstName", AuditLogControlIds.StaffUser.FirstName, this.originalRow.firstName, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "lastName", AuditLogControlIds.StaffUser.LastName, this.originalRow.lastName, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "detailsChangeDate", AuditLogControlIds.StaffUser.DetailsChangeDate, this.originalRow.detailsChangeDate, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "externalAuthenticationProviderFk", AuditLogControlIds.StaffUser.ExternalAuthenticationProviderFk, this.originalRow.externalAuthenticationProviderFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "type", AuditLogControlIds.StaffUser.Type, this.originalRow.type, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "medicalCredentials", AuditLogControlIds.StaffUser.MedicalCredentials, this.originalRow.medicalCredentials, null, true, auditLogActionId);
            }
            else
            {
                // Ordinary update: logAll is false, so only fields whose text form differs are
                // logged. Example: status going from 1 to 2 gives one entry with old "1" and new
                // "2".
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUser.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "login", AuditLogControlIds.StaffUser.Login, this.originalRow.login, this.Row.login, false, auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "modSyncState",
                    AuditLogControlIds.StaffUser.ModSyncState,
                    this.originalRow.modSyncState,
                    this.Row.modSyncState,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUser.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.StaffUser.Status, this.originalRow.status, this.Row.status, false, auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "statusChangeDate",
                    AuditLogControlIds.StaffUser.StatusChangeDate,
                    this.originalRow.statusChangeDate,
                    this.Row.statusChangeDate,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "email", AuditLogControlIds.StaffUser.Email, this.originalRow.email, this.Row.email, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "phone", AuditLogControlIds.StaffUser.Phone, this.originalRow.phone, this.Row.phone, false, auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "middleName",
                    AuditLogControlIds.StaffUser.MiddleName,
                    this.originalRow.middleName,
                    this.Row.middleName,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "firstName",
                    AuditLogControlIds.StaffUser.FirstName,
                    this.originalRow.firstName,
                    this.Row.firstName,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "lastName",
                    AuditLogControlIds.StaffUser.LastName,
                    this.originalRow.lastName,
                    this.Row.lastName,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "detailsChangeDate",
                    AuditLogControlIds.StaffUser.DetailsChangeDate,
                    this.originalRow.detailsChangeDate,
                    this.Row.detailsChangeDate,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "externalAuthenticationProviderFk",
                    AuditLogControlIds.StaffUser.ExternalAuthenticationProviderFk,
                    this.originalRow.externalAuthenticationProviderFk,
                    this.Row.externalAuthenticationProviderFk,
                    false,
                    auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "type", AuditLogControlIds.StaffUser.Type, this.originalRow.type, this.Row.type, false, auditLogActionId);
                this.AddAuditItemIfRequired(
                    identity,
                    objectId,
                    objectType,
                    "medicalCredentials",
                    AuditLogControlIds.StaffUser.MedicalCredentials,
                    this.originalRow.medicalCredentials,
                    this.Row.medicalCredentials,
                    false,
                    auditLogActionId);
            }
        }

        /// <summary>
        /// Compares values by their invariant-culture string form, with null as an empty string, so
        /// unchanged fields produce no entry; logAll skips the comparison.
        /// </summary>
        private void AddAuditItemIfRequired(
            AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            object oldValue,
            object newValue,
            bool logAll,
            Guid? auditLogActionId = null)
        {
            var oldValueStr = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueStr = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldValueStr != newValueStr)
            {
                // Timestamped with the current NodaTime clock instant; this overload passes null
                // where the Guid overload passes the new value.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Guid and Guid? arguments bind here rather than to the object overload, since C# prefers
        /// the Guid? parameter; the new Guid is also handed to the log item.
        /// </summary>
        private void AddAuditItemIfRequired(
            AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            Guid? oldValue,
            Guid? newValue,
            bool logAll,
            Guid? auditLogActionId = null)
        {
            // Guid.ToString gives the default hyphenated form; a missing value becomes an empty
            // string.
            var oldValueStr = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueStr = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldValueStr != newValueStr)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }
        #endregion
    }
}
