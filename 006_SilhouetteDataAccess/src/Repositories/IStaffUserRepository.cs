using Dapper;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Interface contains methods for accessing the staff users
    /// that have authenticated against this home
    /// </summary>
    public interface IStaffUserRepository
    {
        /// <summary>
        /// Database is expected to contain all, or a sub-set, of home users - it's primarily what is shared
        /// between the home and HQ.
        /// </summary>
        /// <remarks>
        /// Should not return deleted users  
        /// </remarks>
        PaginatedDataset<StaffUserDetails> Get(
            int fetch,
            int offset,
            string filter,
            Guid? roleId,
            Guid? accessGroupId,
            QueryParameter<Guid> emailRecipientGroupId = null,
            bool includeHomeUsers = true,
            bool isConnect = false,
            StaffUserStatusFilter userStatusFilter = StaffUserStatusFilter.ActiveOnly);

        /// <summary>
        /// Get a staff user by ID
        /// </summary>
        /// <param name="id">Identifier for the staff user</param>
        /// <param name="includeDeleted">Include deleted users in the search</param>
        /// <returns>If includeDeleted is false nothing is returned if the user is deleted</returns>
        StaffUser Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Get a staff user by their user name.
        /// </summary>
        /// <param name="userName">The user's user name.</param>
        /// <returns>An instance of StaffUser if there's a user with the requested user name, or null.</returns>
        StaffUser GetLocalUser(string userName);

        /// <summary>
        /// Get a staff user by their email address
        /// </summary>
        /// <param name="emailAddress">The user's email</param>
        /// <returns>An instance of StaffUser if there's a user with the requested email address, or null.</returns>
        StaffUser GetLocalUserByEmailAddress(string emailAddress);

        /// <summary>
        /// Delete a staff user 
        /// </summary>
        /// <param name="id"></param>
        void Delete(Guid id);

        /// <summary>
        /// Count the number of users who have the role identified by roleId
        /// </summary>
        int CountByRole(Guid roleId);

        /// <summary>
        /// Count the number of users in the access group identified by accessGroupId
        /// </summary>
        int CountByAccessGroup(Guid accessGroupId);

        /// <summary>
        /// Create a new staff user
        /// </summary>
        /// <param name="userName">A username. Typically LAN/AD username if AD is enabled. Otherwise user selectable.</param>
        /// <param name="firstName">First name</param>
        /// <param name="middleName">Middle name</param>
        /// <param name="lastName">Last name</param>
        /// <param name="phoneNumber">phone number</param>
        /// <param name="email">email address</param>
        /// <param name="status">user account status</param>
        /// <param name="userType">user type</param>
        /// <param name="medicalCredentials">medial credentials provided by the user, such as a registration number</param>
        /// <returns></returns>
        StaffUser Create(
            string userName,
            string firstName, 
            string middleName, 
            string lastName, 
            string phoneNumber, 
            string email, 
            StaffUserStatus status,
            UserType userType,
            string medicalCredentials = null);

        /// <summary>
        /// Update an existing staff user. Record is identified by it's id. If the record doesn't exist then
        /// the call will fail.
        /// </summary>
        StaffUser Update(
            Guid id, 
            string userName,
            string firstName,
            string middleName,
            string lastName,
            string phoneNumber,
            string email, 
            bool forcePasswordChange, 
            StaffUserStatus status, 
            UserType userType,
            string medicalCredentials = null);

        /// <summary>
        /// Stores the last network configuration that the user has logged in with
        /// </summary>
        void SetLastNetworkForUser(Guid staffUserId, Guid networkConfigurationId);

        /// <summary>
        /// Associate a home user with a patient
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="patientId"></param>
        /// <param name="accessStatus"></param>
        void AssociatePatient(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus);

        /// <summary>
        /// Get the staff user to patient association by patient.
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        IList<StaffUserPatient> GetByAssociatedPatient(Guid patientId);

        /// <summary>
        /// Get the staff user to patient association by a user.
        /// This potentially could get a lot of patients as this is unpaginated.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        IList<StaffUserPatient> GetByAssociatedUser(Guid userId);

        /// <summary>
        /// Check if a user has any patients associated with them 
        /// </summary>
        /// <param name="homeUserId">The staff user id that was provided when they logged in</param>
        /// <returns>
        /// Total number of patients registered as being accessed by the authenticated external user.
        /// </returns>
        int GetTotalAssociatedPatientsCount(Guid homeUserId);

        /// <summary>
        /// Search home users 
        /// </summary>
        /// <param name="nameQuery"></param>
        /// <param name="roleId"></param>
        /// <param name="destinationPatientId"></param>
        /// <param name="fetch"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        PaginatedDataset<StaffUser> SearchHomeUsers(string nameQuery, Guid? roleId, Guid? destinationPatientId, int fetch, int offset);

        /// <summary>
        /// Get the staff user to patient association by a user and a patient
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="patientId"></param>
        /// <returns></returns>
        StaffUserPatient GetStaffUserPatient(Guid userId, Guid patientId);

        /// <summary>
        /// Update last queued welcome email date
        /// </summary>
        /// <param name="userId"></param>
        void UpdateLastQueuedWelcomeEmailDate(Guid userId);

        /// <summary>
        /// Update StaffUserPatient's status
        /// </summary>
        void UpdateAssociatePatientAccessStatus(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus, bool resetAccessAttempts = false);

        /// <summary>
        /// Update the medical credentials of a user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="medicalCredentials"></param>
        StaffUser UpdateMedicalCredentials(Guid userId, string medicalCredentials);

        /// <summary>
        /// Stores any invalid access attempts by a user on patients
        /// </summary>
        /// <param name="homeUserId"></param>
        /// <param name="patientId"></param>
        int RecordInvalidAccessAttempt(Guid homeUserId, Guid patientId);

        /// <summary>
        /// Gets a list of all the external users who haven't logged in within the past inactiveDayCount days
        /// </summary>
        /// <param name="inactiveDayCount">The number of days of inactivity</param>
        IList<StaffUser> GetInactiveExternalUsers(int inactiveDayCount);

        /// <summary>
        /// Pairs with DeleteInvalidGroupTypeData, which takes one user id per call, so rows found
        /// here are cleared one user at a time.
        /// </summary>
        IList<StaffUser> GetWithInvalidGroupTypeData();

        void DeleteInvalidGroupTypeData(Guid userId);

        /// <summary>
        /// Changes only the status. Update also takes a status, but it needs every other field
        /// passed in as well.
        /// </summary>
        void UpdateUserStatus(Guid staffUserId, StaffUserStatus userStatus);

        /// <summary>
        /// Returns StaffUserSettings for one user by id.
        /// </summary>
        StaffUserSettings GetUserSettings(Guid staffUserId);

        /// <summary>
        /// Answers for all units at once. Having access to one unit does not make this true; use
        /// HasClinicalAccessToUnit for a single unit.
        /// </summary>
        bool HasClinicalAccessToAllUnits(Guid staffUserId);

        /// <summary>
        /// Checks clinical access to one unit. Unlike GetClinicallyVisibleToUser on
        /// IUnitRepository, it takes a user id rather than a SilhouetteUserInfo.
        /// </summary>
        bool HasClinicalAccessToUnit(Guid staffUserId, Guid unitId);

        /// <summary>
        /// Returns the IUserInfo interface rather than a StaffUser, so callers see only what that
        /// interface exposes.
        /// </summary>
        IUserInfo GetUserInfo(Guid staffUserId);

        /// <summary>
        /// A plain yes or no per user. Units also carry their own showOrders flag, which this
        /// signature does not take.
        /// </summary>
        bool CanViewOrders(Guid staffUserId);

        /// <summary>
        /// Returns assessment type ids, not full records, as a List that callers can modify.
        /// </summary>
        List<Guid> GetAllowedAssessmentTypes(Guid staffUserId);

        /// <summary>
        /// Determines whether two users have an access group in common
        /// that has the ViewUsers permission.
        /// </summary>
        /// <param name="user1Id">A user that may be linked to user 2</param>
        /// <param name="user2Id">A user that may be linked to user 1</param>
        /// <returns></returns>
        bool AreUsersLinkedByAccessGroup(Guid user1Id, Guid user2Id);
    }
}
