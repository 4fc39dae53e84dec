using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Repositories
{
    public interface IStaffUserRepository
    {
        /// <summary>
        /// Gets a paginated collection of staff users.
        /// </summary>
        /// <param name="fetch">The page size.</param>
        /// <param name="offset">The starting page index.</param>
        /// <param name="filter">The (optional) first and last name filter.</param>
        /// <param name="roleId">(optional) The role.</param>
        /// <param name="accessGroupId">(optional) The access group.</param>
        /// <param name="emailRecipientGroupId">(optional) The email recipient group.</param>
        /// <param name="includeHomeUsers">(optional) Include home users.</param>
        /// <param name="isConnect"></param>
        /// <param name="userStatusFilter">Filter users by their status</param>
        PaginatedDataset<StaffUserDetails> Get(int fetch, int offset, string filter, Guid? roleId, Guid? accessGroupId, QueryParameter<Guid> emailRecipientGroupId = null, bool includeHomeUsers = true, bool isConnect = false, StaffUserStatusFilter userStatusFilter = StaffUserStatusFilter.ActiveOnly);

        /// <summary>
        /// Gets a staff user.
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> staff user identifier.</param>
        /// <param name="includeDeleted">By default, we will not show deleted users (which is prefixed with {DELETESTAFFPREFIX}
        /// in the database but we do need them for audit reasons so if true is passed in as a paramter, will include those deleted
        /// users in the query.
        /// </param>
        StaffUser Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Loads the user, with its settings, for building a DTO or changing the account.
        /// </summary>
        Task<StaffUser> GetForDtoAsync(Guid id);

        /// <summary>
        /// Sets the user's password and records it in the password history.
        /// </summary>
        Task UpdatePasswordAsync(Guid id, string newPassword);

        /// <summary>
        /// Get a local staff user by their login name.
        /// </summary>
        /// <param name="userName">The log-in name for the staff user.</param>
        /// <returns>The <see cref="StaffUser"/> instance, or null if not found.</returns>
        StaffUser GetLocalUser(string userName);

        /// <summary>
        /// Updates the user status.
        /// </summary>
        /// <param name="staffUserId">The user identifier.</param>
        /// <param name="userStatus">The user status.</param>
        void UpdateUserStatus(Guid staffUserId, StaffUserStatus userStatus);

        /// <summary>
        /// Gets the user's settings.
        /// </summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <returns>The <see cref="StaffUserSettings"/> instance.</returns>
        StaffUserSettings GetUserSettings(Guid staffUserId);

        /// <summary>
        /// Returns whether or not the given user is assigned to a clinical access group that
        /// has the entire treatment area indicated.
        /// </summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <returns>A <see cref="Boolean"/> index.</returns>
        bool HasClinicalAccessToAllUnits(Guid staffUserId);

        /// <summary>
        /// Returns whether or not the given user is assigned to a clinical access group that has the clinic indicated.
        /// </summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <param name="unitId">The unit identifier.</param>
        /// <returns>A <see cref="bool"/> index.</returns>
        bool HasClinicalAccessToUnit(Guid staffUserId, Guid unitId);

        /// <summary>
        /// Gets the user information for the selected staff user.
        /// </summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <returns>A <see cref="IUserInfo"/> instance.</returns>
        IUserInfo GetUserInfo(Guid staffUserId);

        /// <summary>
        /// Can the user create or view orders?
        /// </summary>
        /// <param name="staffUserId">The user identifier.</param>
        /// <returns>A <see cref="bool"/> index.</returns>
        bool CanViewOrders(Guid staffUserId);

        /// <summary>
        /// Gets a collection of assessment types the current user is allowed to manage.
        /// </summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <returns>A <see cref="List{T}"/> of assessment type identifiers.</returns>
        List<Guid> GetAllowedAssessmentTypes(Guid staffUserId);

        /// <summary>
        /// Whether or not these users share any access groups.
        /// </summary>
        /// <param name="user1Id"></param>
        /// <param name="user2Id"></param>
        /// <returns>A <see cref="bool"/> index, indicating if the users share an access group.</returns>
        bool AreUsersLinkedByAccessGroup(Guid user1Id, Guid user2Id);

        /// <summary>
        /// Loads a user by email address
        /// </summary>
        /// <param name="emailAddress">The email address to search by.</param>
        /// <returns>The <see cref="StaffUser"/> instance, or null if not found.</returns>
        StaffUser GetLocalUserByEmailAddress(string emailAddress);

        /// <summary>
        /// Deletes the user, and any associated data (at least data not tied to a patient).
        /// </summary>
        /// <param name="id">The user identifier.</param>
        void Delete(Guid id);

        /// <summary>
        /// Deletes any group associated data with the given user identifier, if it is no longer valid for the user's group type.
        /// </summary>
        /// <param name="id">The user identifier.</param>
        void DeleteInvalidGroupTypeData(Guid id);

        /// <summary>
        /// Gets a count of how many users belong to the given role id.
        /// </summary>
        /// <param name="roleId">The role identifier.</param>
        /// <returns>The count of users that currently belong to this role.</returns>
        int CountByRole(Guid roleId);

        /// <summary>
        ///  Gets a count of how many users belong to the given access group id.
        /// </summary>
        /// <param name="accessGroupId">The access group identifier.</param>
        /// <returns>The count of users that currently belong to this access group.</returns>
        int CountByAccessGroup(Guid accessGroupId);

        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <param name="userName">The user's logon name.</param>
        /// <param name="firstName">The user's first name.</param>
        /// <param name="middleName">The user's middle name.</param>
        /// <param name="lastName">The user's last name.</param>
        /// <param name="phoneNumber">The user's phone number.</param>
        /// <param name="email">The user's email address.</param>
        /// <param name="status">The user status.</param>
        /// <param name="userType">The user type.</param>
        /// <param name="medicalCredentials">The user's medical credentials.</param>
        /// <returns>A <see cref="StaffUser"/> instance.</returns>
        StaffUser Create(string userName, string firstName, string middleName, string lastName, string phoneNumber,
                string email, StaffUserStatus status, UserType userType, string medicalCredentials = null);

        /// <summary>
        /// Updates an existing user.
        /// </summary>
        /// <param name="id">The user identifier.</param>
        /// <param name="userName">The user's logon name.</param>
        /// <param name="firstName">The user's first name.</param>
        /// <param name="middleName">The user's middle name.</param>
        /// <param name="lastName">The user's last name.</param>
        /// <param name="phoneNumber">The user's phone number.</param>
        /// <param name="email">The user's email address.</param>
        /// <param name="forcePasswordChange">Whether or not to force the user's password to be changed on next logon.</param>
        /// <param name="status">The user status.</param>
        /// <param name="userType">The user type.</param>
        /// <param name="medicalCredentials">The user's medical credentials.</param>
        /// <returns>A <see cref="StaffUser"/> instance.</returns>
        StaffUser Update(Guid id, string userName, string firstName, string middleName, string lastName, string phoneNumber,
                string email, bool forcePasswordChange, StaffUserStatus status, UserType userType,
                string medicalCredentials = null);

        /// <summary>
        /// Updates an existing user medical credentials.
        /// </summary>
        /// <param name="id">The user identifier.</param>
        /// <param name="medicalCredentials">The user's medical credentials.</param>
        /// <returns>A <see cref="StaffUser"/> instance.</returns>
        StaffUser UpdateMedicalCredentials(Guid id, string medicalCredentials);

        /// <summary>
        /// Sets the last network the user logged in with.
        /// </summary>
        /// <param name="staffUserId">The user identifier.</param>
        /// <param name="networkConfigurationId">The network configuration identifier.</param>
        void SetLastNetworkForUser(Guid staffUserId, Guid networkConfigurationId);

        /// <summary>
        /// Associates a user with a patient that they are allowed to access
        /// </summary>
        /// <param name="userId">The id of the user (HCP).</param>
        /// <param name="patientId">The id of the patient.</param>
        /// <param name="accessStatus">The user's access status to this patient.</param>
        void AssociatePatient(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus);

        /// <summary>
        /// Gets all the users associated with a patient
        /// </summary>
        /// <param name="patientId">The id of the patient.</param>
        /// <returns>An <see cref="IList{StaffUserPatient}"/></returns>
        IList<StaffUserPatient> GetByAssociatedPatient(Guid patientId);

        /// <summary>
        /// Gets all the patients associated with a user.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        /// <returns>An <see cref="IList{StaffUserPatient}"/></returns>
        IList<StaffUserPatient> GetByAssociatedUser(Guid userId);

        /// <summary>
        /// Gets the total count of all the associated patients.
        /// </summary>
        /// <param name="homeUserId">The home user identifier.</param>
        /// <returns>An <see cref="Int32"/> instance.</returns>
        int GetTotalAssociatedPatientsCount(Guid homeUserId);

        /// <summary>
        /// Gets a paginated and searchable <see cref="PaginatedDataset{T}"/> of the home users.
        /// </summary>
        /// <param name="nameQuery">The name search query text</param>
        /// <param name="roleId">The search role filter</param>
        /// <param name="destinationPatientId">(Optional) a destination patient filter</param>
        /// <param name="fetch">Pagination fetch</param>
        /// <param name="offset">The pagination offset</param>
        PaginatedDataset<StaffUser> SearchHomeUsers(string nameQuery, Guid? roleId, Guid? destinationPatientId, Int32 fetch, Int32 offset);

        /// <summary>
        /// Gets the staff user patient record for the specified user and patient association.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="patientId">The patient identifier.</param>
        /// <returns>A <see cref="StaffUserPatient"/> instance.</returns>
        StaffUserPatient GetStaffUserPatient(Guid userId, Guid patientId);

        /// <summary>
        /// Updates the last queued welcome email date to Now.
        /// </summary>
        /// <param name="staffUserId">The user identifier</param>
        void UpdateLastQueuedWelcomeEmailDate(Guid staffUserId);

        /// <summary>
        /// Associates a user with a patient that they are allowed to access
        /// </summary>
        /// <param name="userId">The id of the user (HCP)</param>
        /// <param name="patientId">The id of the patient</param>
        /// <param name="accessStatus">The user's new access status to this patient.</param>
        /// <param name="resetAccessAttempts">Whether to clear the current invalid access attempts or not.</param>
        void UpdateAssociatePatientAccessStatus(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus, bool resetAccessAttempts = false);

        /// <summary>
        /// Increases the count of invalid access attempts to a patient.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="patientId">The patient identifier.</param>
        int RecordInvalidAccessAttempt(Guid userId, Guid patientId);

        /// <summary>
        /// Gets a list of users w/ a user type of Home, and class of StaffUser that have had no patient plans access
        /// for the defined amount of time in the past.
        /// </summary>
        /// <param name="inactiveDayCount">The number of days back that determines inactivity</param>
        IList<StaffUser> GetInactiveExternalUsers(int inactiveDayCount);

        /// <summary>
        /// Gets a list of any users w/ invalid associated group type data.
        /// </summary>
        IList<StaffUser> GetWithInvalidGroupTypeData();
    }

    /// <summary>
    /// Staff user data access. It validates names, then writes users, their settings and their
    /// group or patient links inside transactions.
    /// </summary>
    public class StaffUserRepository : IStaffUserRepository
    {
        #region Constants

        /// <summary>
        /// These limits are checked against the trimmed value, so surrounding whitespace does not
        /// count toward them.
        /// </summary>
        public const int UserNameMaxLength = 128;
        public const int UserFirstNameMaxLength = 128;
        public const int UserLastNameMaxLength = 128;
        public const int UserMedicalCredentialsMaxLength = 128;

        #endregion Constants
        #region Methods

        public PaginatedDataset<StaffUserDetails> Get(int fetch, int offset, string filter, Guid? roleId, Guid? accessGroupId, QueryParameter<Guid> emailRecipientGroupId = null, bool includeHomeUsers = true, bool isConnect = false, StaffUserStatusFilter userStatusFilter = StaffUserStatusFilter.ActiveOnly)
        {
            // A null result from the query becomes an empty page, while totalCount is still taken
            // from the out parameter.
            var userList = StaffUser.SelectAllVisibleToCurrentUser(
                filter,
                userStatusFilter,
                roleId,
                accessGroupId,
                emailRecipientGroupId,
                includeHomeUsers,
                isConnect,
                fetch,
                offset,
                out var totalCount) ?? new List<StaffUserDetails>();

            return new PaginatedDataset<StaffUserDetails>(userList, totalCount);
        }

        public StaffUser Get(Guid id, bool includeDeleted = false)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("A User Id is required.");
            }

            return StaffUser.Load(id, includeDeleted);
        }

        public Task<StaffUser> GetForDtoAsync(Guid id)
        {
            // Get throws for Guid.Empty, the same as a direct load.
            return Task.FromResult(this.Get(id));
        }

        /// <summary>
        /// The password is stored trimmed, as the password checks trim what they are given. The
        /// user has now chosen the password, so a forced change is no longer pending. The user row,
        /// the password and its history entry are written in one transaction.
        /// </summary>
        public Task UpdatePasswordAsync(Guid id, string newPassword)
        {
            StaffUser staffUser = this.Get(id);

            if (staffUser is null)
            {
                throw new InvalidOperationException($"Unable to find a User record with the Id {id}");
            }

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                staffUser.NewPassword = newPassword.Trim();
                staffUser.SetForcePasswordChangeOnNextLoginStatus(false);
                staffUser.Save(true);

                PasswordHistory.Add(staffUser.Id, staffUser.CurrentStaffUserPassword.Password);

                transaction.Commit();
            }

            return Task.CompletedTask;
        }

        public StaffUser GetLocalUser(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }

            return StaffUser.LoadByLogin(userName.Trim());
        }

        public void UpdateUserStatus(Guid staffUserId, StaffUserStatus userStatus)
        {
            // Get throws for Guid.Empty. A missing user is ignored without an error.
            StaffUser staffUser = this.Get(staffUserId);

            // The row is saved, and an audit entry written, only when the status actually changes.
            if (staffUser != null && staffUser.Status != userStatus)
            {
                staffUser.Status = userStatus;
                staffUser.Save(true);
            }
        }

        public StaffUserSettings GetUserSettings(Guid staffUserId)
        {
            if (staffUserId == Guid.Empty)
            {
                throw new ArgumentException("A User Id is required.");
            }

            StaffUserSettings settings = StaffUserSettings.SelectByUserId(staffUserId);

            if (settings is null)
            {
                // A new settings object is returned without being saved. It is stored only when
                // the caller saves it.
                settings = StaffUserSettings.CreateNew(staffUserId);
            }

            return settings;
        }

        public bool HasClinicalAccessToAllUnits(Guid staffUserId)
        {
            return StaffUser.HasClinicalAccessToAllUnits(staffUserId);
        }

        public bool HasClinicalAccessToUnit(Guid staffUserId, Guid unitId)
        {
            return StaffUser.HasClinicalAccessToUnit(staffUserId, unitId);
        }

        public IUserInfo GetUserInfo(Guid staffUserId)
        {
            return StaffUser.GetUserInfo(staffUserId);
        }

        public bool CanViewOrders(Guid staffUserId)
        {
            return StaffUser.CanViewOrders(staffUserId);
        }

        public List<Guid> GetAllowedAssessmentTypes(Guid staffUserId)
        {
            return StaffUser.GetAllowedAssessmentTypes(staffUserId);
        }

        public bool AreUsersLinkedByAccessGroup(Guid user1Id, Guid user2Id)
        {
            return StaffUserAccessGroup.GetAccessGroupIntersection(user1Id, user2Id).Any();
        }

        public StaffUser GetLocalUserByEmailAddress(string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                throw new ArgumentNullException("emailAddress");
            }

            return StaffUser.LoadByEmailAddress(emailAddress.Trim());
        }

        /// <summary>
        /// Removes clinical and home links, then the user and the settings, in one transaction. The
        /// user type is not checked here, so both kinds of data are always cleared.
        /// </summary>
        public void Delete(Guid id)
        {
            StaffUser staffUser = Get(id);

            if (staffUser is null)
            {
                throw new InvalidOperationException($"Unable to find a User record with the Id {id}");
            }

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                DeleteClinicalUserData(id);
                DeleteHomeUserData(id);

                staffUser.Delete(false);
                // The settings are deleted after the user inside the same transaction, so neither
                // delete is committed if the other fails.
                staffUser.Settings.Delete();

                transaction.Commit();
            }
        }

        /// <summary>
        /// Clears the data that is invalid for the user's type: recipient and access group links
        /// for Home users, and home patient links for Clinical users. Any other type throws before
        /// anything is deleted.
        /// </summary>
        public void DeleteInvalidGroupTypeData(Guid id)
        {
            StaffUser staffUser = Get(id);

            if (staffUser is null)
            {
                throw new InvalidOperationException($"Unable to find a User record with the Id {id}");
            }

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                switch (staffUser.Type)
                {
                    case UserType.HomeUser:
                        DeleteClinicalUserData(id);
                        break;
                    case UserType.Clinical:
                        DeleteHomeUserData(id);
                        break;
                    default:
                        throw new NotImplementedException("Invalid staff group type.");
                }

                transaction.Commit();
            }
        }

        public int CountByRole(Guid roleId)
        {
            if (roleId == Guid.Empty)
            {
                throw new ArgumentException("roleId");
            }

            return StaffUser.CountByRole(roleId);
        }

        public int CountByAccessGroup(Guid accessGroupId)
        {
            if (accessGroupId == Guid.Empty)
            {
                throw new ArgumentException("accessGroupId");
            }

            return StaffUser.CountByAccessGroup(accessGroupId);
        }

        /// <summary>
        /// A whitespace-only first name passes validation and is stored as given, because
        /// ValidateFirstName only rejects null.
        /// </summary>
        public StaffUser Create(string userName, string firstName, string middleName, string lastName, string phoneNumber,
                                string email, StaffUserStatus status, UserType userType, string medicalCredentials)
        {
            ValidateUserName(userName);
            ValidateFirstName(firstName);
            ValidateLastName(lastName);

            // Login and the optional fields are trimmed, and null optional fields are stored as
            // empty strings.
            StaffUser staff = StaffUser.CreateNew(firstName, lastName);

            staff.Row.login = userName.Trim();
            staff.Row.middleName = middleName?.Trim() ?? string.Empty;
            staff.Row.medicalCredentials = medicalCredentials?.Trim() ?? string.Empty;
            staff.Row.phone = phoneNumber?.Trim() ?? string.Empty;
            staff.Row.email = email?.Trim() ?? string.Empty;
            staff.Status = status;
            staff.Type = userType;

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                staff.Save(true);
                staff.Settings.Save(true);

                transaction.Commit();
            }

            // Reloads the user after the commit, so the caller gets what was stored rather than
            // the in-memory object.
            return Get(staff.Id);
        }

        /// <summary>
        /// Values are assigned through properties without being trimmed here. Any normalisation
        /// depends on the StaffUser setters.
        /// </summary>
        public StaffUser Update(Guid id, string userName, string firstName, string middleName, string lastName, string phoneNumber,
                string email, bool forcePasswordChange, StaffUserStatus status, UserType userType, string medicalCredentials)
        {
            ValidateUserName(userName);
            ValidateFirstName(firstName);
            ValidateLastName(lastName);

            // Deleted users are excluded, so updating a deleted user throws as if the user were
            // unknown.
            StaffUser staff = Get(id, false);

            if (staff == null)
            {
                throw new InvalidOperationException($"Unable to find a User record with the Id {id}");
            }

            staff.UserName = userName;
            staff.FirstName = firstName;
            staff.MiddleName = middleName;
            staff.LastName = lastName;
            staff.MedicalCredentials = medicalCredentials;
            staff.PhoneNumber = phoneNumber;
            staff.Email = email;
            staff.Status = status;
            staff.Type = userType;
            staff.SetForcePasswordChangeOnNextLoginStatus(forcePasswordChange);

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                staff.Save(true);
                staff.Settings.Save(true);

                transaction.Commit();
            }

            return Get(staff.Id);
        }

        public StaffUser UpdateMedicalCredentials(Guid id, string medicalCredentials)
        {
            // A null value passes, because the length check yields false for null.
            ValidateMedicalCredentials(medicalCredentials);

            StaffUser staff = Get(id, false);

            if (staff == null)
            {
                throw new InvalidOperationException($"Unable to find a User record with the Id {id}");
            }

            staff.MedicalCredentials = medicalCredentials;

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                staff.Save(true);
                staff.Settings.Save(true);

                transaction.Commit();
            }

            return Get(staff.Id);
        }

        /// <summary>
        /// Saved only when LastNetwork actually changed, and without an audit entry.
        /// </summary>
        public void SetLastNetworkForUser(Guid staffUserId, Guid networkConfigurationId)
        {
            StaffUserSettings settings = StaffUserSettings.SelectByUserId(staffUserId);

            if (settings == null)
            {
                settings = StaffUserSettings.CreateNew(staffUserId);
            }

            settings.LastNetwork = networkConfigurationId;

            if (settings.IsDirty)
            {
                settings.Save(false);
            }
        }

        /// <summary>
        /// Associates a user with a patient that they are allowed to access
        /// </summary>
        /// <param name="userId">The id of the user (HCP)</param>
        /// <param name="patientId">The id of the patient</param>
        /// <param name="accessStatus">The user's access status to this patient.</param>
        public void AssociatePatient(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus)
        {
            // A new link is created on every call, with no check for an existing one for this user
            // and patient.
            var association = StaffUserPatient.CreateNew(userId, patientId, accessStatus);
            association.Save(true);
        }

        /// <summary>
        /// Gets all the users associated with a patient
        /// </summary>
        /// <param name="patientId">The id of the patient.</param>
        /// <returns>An <see cref="IList{StaffUserPatient}"/></returns>
        public IList<StaffUserPatient> GetByAssociatedPatient(Guid patientId)
        {
            return StaffUserPatient.SelectByPatientId(patientId);
        }

        /// <summary>
        /// Gets all the patients associated with a user.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        /// <returns>An <see cref="IList{StaffUserPatient}"/></returns>
        public IList<StaffUserPatient> GetByAssociatedUser(Guid userId)
        {
            return StaffUserPatient.SelectByUserId(userId);
        }

        /// <summary>
        /// Gets the total count of all the associated patients.
        /// </summary>
        /// <param name="homeUserId">The home user identifier.</param>
        /// <returns>An <see cref="int"/> instance.</returns>
        public int GetTotalAssociatedPatientsCount(Guid homeUserId)
        {
            return StaffUserPatient.GetTotalAssociatedPatientsCount(homeUserId);
        }

        /// <summary>
        /// Gets a paginated and searchable <see cref="PaginatedDataset{T}"/> of the home users.
        /// </summary>
        /// <param name="nameQuery">The name search query text</param>
        /// <param name="roleId">The search role filter</param>
        /// <param name="destinationPatientId">(Optional) a destination patient filter</param>
        /// <param name="fetch">Pagination fetch</param>
        /// <param name="offset">The pagination offset</param>
        /// <returns>A <see cref="PaginatedDataset{T}"/> of home users</returns>
        public PaginatedDataset<StaffUser> SearchHomeUsers(string nameQuery, Guid? roleId, Guid? destinationPatientId, int fetch, int offset)
        {
            List<StaffUser> users = StaffUser.SearchHomeUsers(nameQuery, roleId, destinationPatientId, fetch, offset, out int totalCount) ?? new List<StaffUser>();

            return new PaginatedDataset<StaffUser>(users, totalCount);
        }

        /// <summary>
        /// Gets the staff user patient record for the specified user and patient association.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="patientId">The patient identifier.</param>
        /// <returns>A <see cref="StaffUserPatient"/> instance.</returns>
        public StaffUserPatient GetStaffUserPatient(Guid userId, Guid patientId)
        {
            return StaffUserPatient.SelectByUserAndPatient(userId, patientId);
        }

        /// <summary>
        /// Updates the last queued welcome email date to Now.
        /// </summary>
        /// <param name="staffUserId">The user identifier</param>
        public void UpdateLastQueuedWelcomeEmailDate(Guid staffUserId)
        {
            StaffUserSettings staffUserSettings = StaffUserSettings.SelectByUserId(staffUserId);

            if (staffUserSettings is null)
            {
                staffUserSettings = StaffUserSettings.CreateNew(staffUserId);
            }

            // The timestamp uses the server's local offset, not UTC.
            staffUserSettings.LastQueuedWelcomeEmailDate = DateTimeOffset.Now;
            staffUserSettings.Save(true);
        }

        /// <summary>
        /// Associates a user with a patient that they are allowed to access
        /// </summary>
        /// <param name="userId">The id of the user (HCP)</param>
        /// <param name="patientId">The id of the patient</param>
        /// <param name="accessStatus">The user's new access status to this patient.</param>
        /// <param name="resetAccessAttempts">Whether to clear the current invalid access attempts or not.</param>
        public void UpdateAssociatePatientAccessStatus(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus,
                bool resetAccessAttempts = false)
        {
            StaffUserPatient association = StaffUserPatient.SelectByUserAndPatient(userId, patientId);

            if (association is null)
            {
                throw new InvalidOperationException(
                        $"User {userId} has not been assigned patient {patientId}. Unable to update the access status.");
            }

            association.AccessStatus = accessStatus;
            // The attempt count is kept unless a reset is asked for.
            association.InvalidAccessAttempts = resetAccessAttempts ? 0 : association.InvalidAccessAttempts;
            association.Save(true);
        }

        /// <summary>
        /// Increases the count of invalid access attempts to a patient.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="patientId">The patient identifier.</param>
        public int RecordInvalidAccessAttempt(Guid userId, Guid patientId)
        {
            // Read, increment and save are separate steps, so two concurrent calls can both read
            // the same count and lose one increment.
            StaffUserPatient association = StaffUserPatient.SelectByUserAndPatient(userId, patientId);

            if (association is null)
            {
                throw new InvalidOperationException(
                        $"User {userId} has not been assigned patient {patientId}. Unable to update the invalid access attempts.");
            }

            association.InvalidAccessAttempts++;
            association.Save(true);

            return association.InvalidAccessAttempts;
        }

        /// <summary>
        /// Gets a list of users w/ a user type of Home, and class of StaffUser that have had no patient plans access
        /// for the defined amount of time in the past.
        /// </summary>
        /// <param name="inactiveDayCount">The number of days back that determines inactivity</param>
        public IList<StaffUser> GetInactiveExternalUsers(int inactiveDayCount)
        {
            return StaffUser.GetInactiveExternalUsers(inactiveDayCount);
        }

        /// <summary>
        /// Gets a list of any users w/ invalid associated group type data.
        /// </summary>
        public IList<StaffUser> GetWithInvalidGroupTypeData()
        {
            return StaffUser.GetWithInvalidGroupTypeData();
        }

        #endregion Methods
        #region Helpers

        /// <summary>
        /// Runs inside the caller's transaction. Links are deleted with false, so they do not
        /// commit on their own.
        /// </summary>
        private void DeleteClinicalUserData(Guid userId)
        {
            List<StaffUserRecipientGroup> recipientGroupAssociations = StaffUserRecipientGroup.SelectByStaffUserId(userId, false);

            // This null check is kept in front of Any, unlike the access group list below, whose
            // Any call would throw on a null list.
            if (recipientGroupAssociations != null && recipientGroupAssociations.Any())
            {
                foreach (StaffUserRecipientGroup recipientGroupAssociation in recipientGroupAssociations)
                {
                    recipientGroupAssociation.Delete(false);
                }
            }

            IList<StaffUserAccessGroup> accessGroupAssociations = StaffUserAccessGroup.SelectByUserId(userId);

            if (accessGroupAssociations.Any())
            {
                foreach (StaffUserAccessGroup accessGroup in accessGroupAssociations)
                {
                    accessGroup.Delete(false);
                }
            }
        }

        private void DeleteHomeUserData(Guid userId)
        {
            IList<StaffUserPatient> associations = StaffUserPatient.SelectByUserId(userId);

            if (associations.Any())
            {
                foreach (StaffUserPatient association in associations)
                {
                    association.Delete(false);
                }
            }
        }

        private void ValidateLastName(string lastName)
        {
            if (string.IsNullOrWhiteSpace(lastName))
            {
                throw new InvalidOperationException("A last name is required.");
            }

            if (lastName.Trim().Length > UserLastNameMaxLength)
            {
                throw new InvalidOperationException($"The user's last name is too long.  The maximum length is {UserLastNameMaxLength}");
            }
        }

        /// <summary>
        /// Only null is rejected, so an empty or whitespace-only first name is allowed.
        /// </summary>
        private void ValidateFirstName(string firstName)
        {
            if (firstName == null)
            {
                throw new InvalidOperationException("A first name is required.");
            }

            if (firstName.Trim().Length > UserFirstNameMaxLength)
            {
                throw new InvalidOperationException($"The user's first name is too long.  The maximum length is {UserFirstNameMaxLength}");
            }
        }

        private void ValidateUserName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new InvalidOperationException("A user name is required.");
            }

            if (userName.Trim().Length > UserNameMaxLength)
            {
                throw new InvalidOperationException($"The user name is too long.  The maximum length is {UserNameMaxLength}");
            }
        }

        private void ValidateMedicalCredentials(string medicalCredentials)
        {
            if (medicalCredentials?.Trim().Length > UserMedicalCredentialsMaxLength)
            {
                throw new InvalidOperationException($"The user medical Credentials is too long.  The maximum length is {UserMedicalCredentialsMaxLength}");
            }
        }

        #endregion
    }
}
