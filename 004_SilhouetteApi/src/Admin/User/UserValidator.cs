/*
 * Validates create, update and delete requests for clinical and home users and returns a list of
 * OperationError, where an empty list means the request may go ahead. CanCreate and
 * CanCreateHomeUser both run ValidateUserCreate with the expected user type. It checks the object,
 * user name and email uniqueness and roles, and for clinical users also role assignability and
 * access groups. CanUpdate follows a similar sequence against the stored user. Most stages stop at
 * the first failure with a single error, so their order decides which message a caller sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.User
{
    using Role = Silhouette.DataAccess.Domain.Role;

    public partial class UserValidator : BaseValidator, IUserValidator
    {
        private readonly IRoleRepository roleRepository;
        private readonly IStaffUserRepository userRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IAccessGroupRepository accessGroupRepository;

        public UserValidator(IRoleRepository roleRepository, IStaffUserRepository userRepository, 
            IPatientRepository patientRepository, IClaimsPrincipalProvider claimsPrincipalProvider, 
            IAccessGroupRepository accessGroupRepository)
        {
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.accessGroupRepository = accessGroupRepository ?? throw new ArgumentNullException(nameof(accessGroupRepository));
        }

        public IReadOnlyList<OperationError> CanCreate(UserDto user)
        {
            // Clinical creation is exactly the shared create validation with the clinical user
            // type; no rules are added here.
            return ValidateUserCreate(user, UserType.Clinical);
        }
        
        public IReadOnlyList<OperationError> CanCreateHomeUser(HomeUserDto user)
        {
            // HomeUserDto is accepted where a UserDto is expected, so the shared rules run with
            // the home user type; the returned list is a new one and is extended below.
            var errors = ValidateUserCreate(user, UserType.HomeUser);
            // A null user already has its single "A User is required." error, and the checks below
            // would dereference it.
            if (user == null)
            {
                return errors;
            }
            
            // The shared rules treat a blank email as free, but home users must supply one. This
            // error is added even if shared validation already failed, so a response can hold
            // several errors.
            if (string.IsNullOrWhiteSpace(user.Email))
            {
                errors.Add(new OperationError(nameof(user.Email), "An email address is required."));
            }
            
            if (user.MedicalCredentials != null)
            {
                errors.Add(new OperationError(nameof(user.MedicalCredentials), "Medical credentials cannot be added for home user."));
            }
            
            // Patient lookups run only when every other check has passed, which spares repository
            // calls for requests that are already invalid.
            if (errors.Any())
            {
                return errors;
            }
            
            if (user.AssociatedPatients != null)
            {
                // The loop does not stop early: each patient whose status is not Active adds the
                // same error, so two inactive patients out of three give two entries.
                foreach (var patient in user.AssociatedPatients)
                {
                    var objectStatus = patientRepository.GetObjectStatus(patient.PatientId);
                    if (objectStatus.DomainObjectStatus != DomainObjectStatus.Active)
                    {
                        errors.Add(new OperationError(nameof(user.AssociatedPatients), "Patient is not valid. Please refresh."));
                    }
                }
            }

            return errors.ToArray();
        }
        
        /// <summary>
        /// Shared create rules for both user types. Each stage returns as soon as it fails, so at
        /// most one stage's errors come back.
        /// </summary>
        private List<OperationError> ValidateUserCreate(UserDto user, UserType expectedGroupType)
        {
            if (user == null)
                return new List<OperationError> {new OperationError(nameof(UserDto), "A User is required.")};

            // The base validator's object validation runs first, and any errors it finds are
            // returned unchanged.
            var validationResult = TryValidateObject(user);
            if (validationResult.Any())
                return validationResult;

            // A user linked to an external authentication provider is rejected outright.
            if (user.ExternalAuthenticationProviderId.HasValue)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.ExternalAuthenticationProviderId), "External users cannot be created.")};
            }

            // The user name is always looked up, but the email is looked up only when it is not
            // blank; a blank email counts as free.
            var userNameFree = userRepository.GetLocalUser(user.UserName) == null;
            var emailAddressFree = true;
            if (!string.IsNullOrWhiteSpace(user.Email))
            {
                emailAddressFree = userRepository.GetLocalUserByEmailAddress(user.Email) == null;
            }

            // When both the name and the email are taken, the result is one combined error keyed
            // on UserName rather than two separate errors.
            if (!userNameFree && !emailAddressFree)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.UserName), "The user name and email address are already in use.")};
            }
            if (!userNameFree)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.UserName), "The user name is already in use.")};
            }
            if (!emailAddressFree)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.Email), "The email address is already in use.")};
            }

            // At least one role is required; IsNullOrEmpty covers both a missing list and an empty
            // one.
            if (user.RoleIds.IsNullOrEmpty())
                return new List<OperationError>
                    {new OperationError(nameof(UserDto.RoleIds), "The user must be assigned to at least one role.")};

            // Roles are checked in order, and the first failing id ends validation, so the ids
            // after it are not looked up.
            foreach (var newStaffGroupId in user.RoleIds)
            {
                var staffGroupValidationResult = CheckStaffGroupId(newStaffGroupId, expectedGroupType);
                if (staffGroupValidationResult.Any())
                    return staffGroupValidationResult;
            }

            // Clinical users continue to role assignability, then access group assignability, then
            // the existence of each access group. A null access group list becomes an empty array,
            // so all three checks still run.
            if (expectedGroupType == UserType.Clinical)
            {
                var clinicalUserRolesValidation = CheckClinicalUserRolesAreAssignable(user.RoleIds);
                if (clinicalUserRolesValidation.Any())
                {
                    return clinicalUserRolesValidation;
                }
                
                var accessGroupIds = user.AccessGroups ?? Array.Empty<Guid>();
                var allAccessGroupsAssignable = CheckAllAccessGroupsAreAssignable(accessGroupIds);
                if (allAccessGroupsAssignable.Any())
                {
                    return allAccessGroupsAssignable;
                }
                
                var accessGroupsResult = CheckAccessGroups(accessGroupIds);
                // The existence check's list is returned even when it is empty, and an empty list
                // is the success result for a clinical user.
                return accessGroupsResult;
            }

            // Home users cannot be given access groups at creation; a null list and an empty list
            // both pass.
            if (user.AccessGroups?.Any() == true)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.AccessGroups), "The home user cannot be assigned to any access group.")};
            }
            
            return new List<OperationError>();
        }

        /// <summary>
        /// Mirrors creation but compares against the stored user: uniqueness is rechecked only for
        /// values that changed, and the stored user's type, not the DTO, decides which rules apply.
        /// </summary>
        public IReadOnlyList<OperationError> CanUpdate(UserDto user)
        {
            if (user == null)
                return new List<OperationError>
                    {new OperationError(nameof(UserDto), "A User is required.")};

            var validationResult = TryValidateObject(user);
            if (validationResult.Any())
                return validationResult;

            // Guid.Empty counts as missing, so a null id and an empty id both give "A User Id is
            // required."
            if (!user.Id.HasValue || user.Id.Value == Guid.Empty)
                return new List<OperationError>
                    {new OperationError(nameof(UserDto.Id), "A User Id is required.")};

            var existingUser = userRepository.Get(user.Id.Value);
            if (existingUser == null)
                return new List<OperationError>
                    {new OperationError(nameof(UserDto.Id), "The User Id is invalid.")};
            
            var userNameFree = true;
            // The comparison with the stored login is ordinal and case-sensitive, so changing
            // "Alice" to "alice" counts as a change and triggers a lookup. An unchanged name skips
            // the lookup, so a user never collides with their own record.
            if (!string.Equals(user.UserName, existingUser.Row.login))
            {
                userNameFree = userRepository.GetLocalUser(user.UserName) == null;
            }
            var emailAddressFree = true;
            // The email comparison ignores case under the invariant culture, so a change in letter
            // case alone skips the lookup. A blank email also skips it and is handled by the home
            // user rule below.
            if (!string.IsNullOrWhiteSpace(user.Email) && !string.Equals(user.Email, existingUser.Email, StringComparison.InvariantCultureIgnoreCase))
            {
                emailAddressFree = userRepository.GetLocalUserByEmailAddress(user.Email) == null;
            }

            if (!userNameFree && !emailAddressFree)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.UserName), "The user name and email address are already in use.")};
            }
            if (!userNameFree)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.UserName), "The user name is already in use.")};
            }
            if (!emailAddressFree)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.Email), "The email address is already in use.")};
            }

            // Home users must keep an email address and cannot gain medical credentials; clinical
            // users skip both rules.
            if (existingUser.Type == UserType.HomeUser && string.IsNullOrWhiteSpace(user.Email))
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.Email), "An email address is required.")};
            }
            
            if (existingUser.Type == UserType.HomeUser && user.MedicalCredentials != null)
            {
                return new List<OperationError>
                    {new OperationError(nameof(user.MedicalCredentials), "Medical credentials cannot be added for home user.")};
            }

            if (user.RoleIds.IsNullOrEmpty())
                return new List<OperationError>
                    {new OperationError(nameof(UserDto.RoleIds), "The user must be assigned to at least one role.")};
            foreach (var newStaffGroupId in user.RoleIds)
            {
                // Roles must match the stored user's type, so an update cannot move a user between
                // clinical and home roles.
                var staffGroupValidationResult = CheckStaffGroupId(newStaffGroupId, expectedGroupType: existingUser.Type);
                if (staffGroupValidationResult.Any())
                    return staffGroupValidationResult;
            }

            // On update, access groups are only checked for existence, and a null list passes.
            var accessGroupsResults = CheckAccessGroups(user.AccessGroups);
            if (accessGroupsResults.Any())
                return accessGroupsResults;
            
            // Permitted to edit role and access groups for Home Users
            if (existingUser.Type == UserType.HomeUser)
            {
                return Array.Empty<OperationError>();
            }
            
            // For a clinical user, the final result is whatever the own-account check returns, and
            // an empty list means valid.
            var editingOwnAccountResult = CheckEditingOwnClinicalUserAccount(user);
            return editingOwnAccountResult;
        }

        /// <summary>
        /// Deletion reports problems as errors, except for a null user, which throws
        /// ArgumentNullException instead.
        /// </summary>
        public IReadOnlyList<OperationError> CanDelete(StaffUser user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            var result = new List<OperationError>();

            // The only rule is that a user cannot delete the account they are signed in with, so
            // any other user gets an empty list.
            if (IsCurrentUser(user.Id))
                result.Add(new OperationError(nameof(UserDto.Id), "Unable to delete the current logged on user."));

            return result;
        }

        /// <summary>
        /// Checks one role id and returns at most one error: a missing id, an unknown role, or a
        /// role whose type differs from the expected type.
        /// </summary>
        private List<OperationError> CheckStaffGroupId(Guid? newStaffGroupId, UserType? expectedGroupType)
        {
            var result = new List<OperationError>();

            // Null and Guid.Empty are both treated as having no id.
            if (!newStaffGroupId.HasValue || newStaffGroupId.Value == Guid.Empty)
            {
                result.Add(new OperationError(nameof(UserDto.RoleIds), "A staff group Id is required."));
                return result;
            }

            var newStaffGroup = roleRepository.Get(newStaffGroupId.Value);
            if (newStaffGroup == null)
            {
                result.Add(new OperationError(nameof(UserDto.RoleIds), "Invalid staff group Id."));
                return result;
            }

            // A null expected type skips the type comparison, so a role of either type is
            // accepted.
            if (expectedGroupType != null)
            {
                if (newStaffGroup.Type != expectedGroupType)
                {
                    result.Add(new OperationError(nameof(UserDto.RoleIds), "Selected group is not valid for this user."));
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike most checks, this one keeps going and adds one error for each id it cannot find,
        /// so two unknown ids give two identical errors. A null array gives an empty list.
        /// </summary>
        private List<OperationError> CheckAccessGroups(Guid[] accessGroupIds)
        {
            var validationResult = new List<OperationError>();
            if (accessGroupIds != null)
            {
                foreach (var accessGroupId in accessGroupIds)
                {
                    var accessGroup = accessGroupRepository.Get(accessGroupId);
                    if (accessGroup == null)
                    {
                        validationResult.Add(
                            new OperationError(nameof(UserDto.AccessGroups), $"Invalid access group detected"));
                    }
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Thin wrapper over the role repository lookup; the result can be null for an unknown id,
        /// as the null check in CheckStaffGroupId handles.
        /// </summary>
        private Role GetRole(Guid id)
        {
            return roleRepository.Get(id);
        }

        /// <summary>
        /// The repository is queried as soon as this is called, but the mapping to AssignedRoleId
        /// runs only when the result is enumerated; role must not be null, because its Id is read.
        /// </summary>
        private IEnumerable<Guid> GetAssignableRoleIds(Role role)
        {
            return roleRepository.GetRoleAssignableRoles(role.Id).Select(assignableRole => assignableRole.AssignedRoleId);
        }
    }
}
