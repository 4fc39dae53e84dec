/*
 * Implements the home user operations behind the controller: creation, role assignment, lookups by
 * patient or by user, paged search, and adding or changing the access status of a user-to-patient
 * link. Creation writes the user, its roles and its patient links inside one read-committed
 * transaction. It then sets the password through the token service and deletes the user if
 * anything throws. Link changes first check that the user exists and is a home user, and that the
 * patient is not missing, merged or deleted; only then do they read the existing link. Input and
 * state failures come back as operation results with a status and a field-keyed error, not as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Patient;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;

namespace Silhouette.Api.Admin.User
{
    using Role = Silhouette.DataAccess.Domain.Role;

    public class HomeUserService : IHomeUserService
    {
        private readonly IPatientRepository patientRepository;
        private readonly IStaffUserRepository userRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IUserValidator userValidator;
        private readonly IMapper mapper;
        /// <summary>
        /// Sets passwords outside the database transaction; it is called only after the creation
        /// transaction commits.
        /// </summary>
        private readonly ITokenServiceAdaptor tokenServiceAdaptor;
        /// <summary>
        /// Supplies the active details assessment type used when mapping associated patients.
        /// </summary>
        private readonly IAssessmentTypeDataLoader dataLoader;

        public HomeUserService(
            IPatientRepository patientRepository,
            IStaffUserRepository userRepository,
            IRoleRepository roleRepository,
            IUserValidator userValidator,
            IMapper mapper,
            ITokenServiceAdaptor tokenServiceAdaptor,
            IAssessmentTypeDataLoader dataLoader)
        {
            // Every dependency is required, and any null one fails construction with
            // ArgumentNullException.
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.userValidator = userValidator ?? throw new ArgumentNullException(nameof(userValidator));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.tokenServiceAdaptor = tokenServiceAdaptor ?? throw new ArgumentNullException(nameof(tokenServiceAdaptor));
            this.dataLoader = dataLoader ?? throw new ArgumentNullException(nameof(dataLoader));
        }

        /// <summary>
        /// Validates with the user validator, writes the user as UserType.HomeUser with its roles
        /// and Active patient links, and sets the password. It then rebuilds the DTO from the roles
        /// and links read back from storage. It returns InvalidOperation with the validator's
        /// errors, or with the exception message when any write throws.
        /// </summary>
        public async Task<IOperationResult<HomeUserDto>> CreateHomeUserAsync(HomeUserDto userDto)
        {
            // The controller also rejects null, but this check keeps the method usable on its own.
            if (userDto == null)
            {
                return OperationResult<HomeUserDto>.Error(
                    OperationStatus.InvalidOperation,
                    new OperationError(nameof(userDto), "Please provided a User to create."));
            }

            var validationErrors = this.userValidator.CanCreateHomeUser(userDto);

            // Any validator error stops creation before any database write, and all the errors are
            // returned together.
            if (validationErrors.Any())
            {
                return OperationResult<HomeUserDto>.Error(OperationStatus.InvalidOperation, validationErrors.ToArray());
            }

            // Declared outside the try so the catch block can tell whether the user row was
            // created.
            StaffUser user = null;

            try
            {
                // Commit runs only after the user, role and patient-link writes have all returned.
                using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
                {
                    user = this.userRepository.Create(
                        userDto.UserName,
                        userDto.FirstName,
                        userDto.MiddleName,
                        userDto.LastName,
                        userDto.PhoneNumber,
                        userDto.Email,
                        userDto.Status,
                        UserType.HomeUser);

                    // A brand-new user has no groups, so passing an empty current list makes every
                    // requested role id an addition.
                    this.SetRolesForUser(user.Id, userDto.RoleIds, new List<Role>());

                    if (userDto.AssociatedPatients != null)
                    {
                        foreach (var patient in userDto.AssociatedPatients)
                        {
                            // This must not fail due to prior validation. If it still fails, throw an exception
                            this.userRepository.AssociatePatient(
                                user.Id,
                                patient.PatientId,
                                StaffUserPatientAccessStatus.Active);
                        }
                    }

                    transaction.Commit();
                }

                // The password call runs after the commit, so a failure here leaves a committed
                // user, which the catch block then deletes.
                await this.tokenServiceAdaptor.SetPassword(user.Id, userDto.Password, userDto.ForcePasswordChange, true);
            }
            catch (Exception ex)
            {
                // user is non-null once Create has returned. The error is therefore keyed to
                // Password whenever the failure came after that point, including a failing role or
                // patient write. A failure before Create is keyed to userDto.
                if (user != null)
                {
                    // The user was created but the password was not set, delete it
                    this.userRepository.Delete(user.Id);
                }

                return OperationResult<HomeUserDto>.Error(
                    OperationStatus.InvalidOperation,
                    new OperationError(user != null ? nameof(userDto.Password) : nameof(userDto), ex.Message));
            }

            // Fetching again the data to have an accurate StaffUser object without any null or default values that weren't provided when creating the user
            var associatedPatients = this.userRepository.GetByAssociatedUser(user.Id);
            var staffGroups = this.roleRepository.GetByUser(user.Id);

            var resultDto = this.mapper.Map<HomeUserDto>(user);

            // Home users are returned with no access groups. RoleIds and AssociatedPatients come
            // from the rows just read, not from the request.
            resultDto.AccessGroups = Array.Empty<Guid>();
            resultDto.RoleIds = staffGroups.Select(staffGroup => staffGroup.Id).ToArray();
            resultDto.AssociatedPatients = this.mapper.Map<IList<StaffUserPatient>, List<HomeUserPatientDto>>(associatedPatients);

            return OperationResult<HomeUserDto>.Ok(resultDto);
        }

        /// <summary>
        /// Makes the user's roles match newStaffGroupIds by comparing them with currentStaffGroups.
        /// Groups in the current list but not in the new one get Delete(false), and new ids missing
        /// from the current list are added through the role repository. For example, current {A, B}
        /// and new {B, C} calls Delete on A, adds C and leaves B untouched. A null new list removes
        /// every current group, and a duplicate new id is added once because Except yields distinct
        /// values.
        /// </summary>
        public void SetRolesForUser(Guid staffUserId, Guid[] newStaffGroupIds, IList<Role> currentStaffGroups)
        {
            newStaffGroupIds ??= Array.Empty<Guid>();

            var currentStaffGroupIds = currentStaffGroups.Select(staffGroup => staffGroup.Id).ToArray();

            var groupsToDelete = currentStaffGroups.Where(staffGroup => !newStaffGroupIds.Contains(staffGroup.Id));
            var groupIdsToAdd = newStaffGroupIds.Except(currentStaffGroupIds);

            foreach (var staffGroup in groupsToDelete)
            {
                staffGroup.Delete(false);
            }

            foreach (var groupId in groupIdsToAdd)
            {
                this.roleRepository.AddStaffUserToRole(groupId, staffUserId);
            }
        }

        /// <summary>
        /// Builds one DTO per link to the patient and loads each user with a separate repository
        /// call. Each DTO's AssociatedPatients lists only this patient with the link's access
        /// status, not the user's other links.
        /// </summary>
        public IOperationResult<IList<HomeUserDto>> GetHomeUsersByPatient(Guid patientId)
        {
            var associatedUsers = this.userRepository.GetByAssociatedPatient(patientId);
            var homeUsersResult = new List<HomeUserDto>(associatedUsers.Count);

            foreach (var associatedUser in associatedUsers)
            {
                var user = this.userRepository.Get(associatedUser.UserId, false);
                var resultDto = this.mapper.Map<HomeUserDto>(user);
                resultDto.AssociatedPatients = new List<HomeUserPatientDto>
                {
                    new ()
                    {
                        PatientId = patientId,
                        AccessStatus = associatedUser.AccessStatus
                    }
                };

                homeUsersResult.Add(resultDto);
            }

            return OperationResult<IList<HomeUserDto>>.Ok(homeUsersResult);
        }

        /// <summary>
        /// One page of home users matching the name and role, leaving out those already
        /// associated with the destination patient.
        /// </summary>
        public IOperationResult<PaginatedDatasetResponse<HomeUserDto>> SearchHomeUsers(string nameQuery, Guid? roleId, Guid? destinationPatientId, int pageNumber, int pageSize)
        {
            // The page number and size are turned into a fetch count and a row offset for the
            // repository. The response echoes the requested page values together with the
            // repository's total match count, not the number of rows in this page.
            var pagination = PaginationHelper.GetFetchOffSet(pageNumber, pageSize);
            var users = this.userRepository.SearchHomeUsers(nameQuery, roleId, destinationPatientId, pagination.Fetch, pagination.Offset);
            var userDtos = users.Dataset.Select(user => this.mapper.Map<HomeUserDto>(user)).ToList();

            return OperationResult<PaginatedDatasetResponse<HomeUserDto>>.Ok(new PaginatedDatasetResponse<HomeUserDto>(userDtos, pageNumber, pageSize, users.TotalCount));
        }

        /// <summary>
        /// Maps each linked patient with one patient read per link. The active details assessment
        /// type is looked up once for all of them and may be null.
        /// </summary>
        public IOperationResult<AssociatedPatientsToHomeUserDto> GetAssociatedPatients(Guid homeUserId)
        {
            var associatedPatients = this.userRepository.GetByAssociatedUser(homeUserId);
            var associatedPatientsDto = new List<PatientBasicDataDto>(associatedPatients.Count);
            var assessmentType = this.dataLoader.GetActiveOrNull(PatientDetailsIds.DetailsAssessmentTypeId);
            
            foreach (var associatedPatient in associatedPatients)
            {
                var patient = this.patientRepository.Get(associatedPatient.PatientId, false);
                associatedPatientsDto.Add(PatientMapper.MapToAssociatedPatient(assessmentType, patient, associatedPatient.AccessStatus));
            }

            // The repository total minus the number of patients returned is reported as
            // non-accessible; for example, a total of 5 with 3 patients returned gives 2.
            var totalCount = this.userRepository.GetTotalAssociatedPatientsCount(homeUserId);

            var result = new AssociatedPatientsToHomeUserDto
            {
                AccessiblePatients = associatedPatientsDto.ToArray(),
                NonAccessiblePatientsCount = totalCount - associatedPatientsDto.Count
            };

            return OperationResult<AssociatedPatientsToHomeUserDto>.Ok(result);
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failing input decides the error: empty
        /// user id, unknown user (NotFound), user who is not a home user, empty patient id, then
        /// the patient's status.
        /// </summary>
        public IOperationResult AssociateHomeUserToPatient(Guid homeUserId, Guid patientId)
        {
            if (homeUserId == Guid.Empty)
            {
                return OperationResult.Error(OperationStatus.InvalidOperation, new OperationError(nameof(homeUserId), "A user id is required"));
            }
            
            var user = this.userRepository.Get(homeUserId, false);

            if (user == null)
            {
                return OperationResult.Error(OperationStatus.NotFound, new OperationError(nameof(homeUserId), "No user matches the provided id."));
            }

            if (user.Type != UserType.HomeUser)
            {
                return OperationResult.Error(OperationStatus.InvalidOperation, new OperationError(nameof(homeUserId), "The provided user is not a Home User."));
            }

            if (patientId == Guid.Empty)
            {
                return OperationResult.Error(OperationStatus.InvalidOperation, new OperationError(nameof(patientId), "A patient id is required"));
            }

            var patientStatus = this.patientRepository.GetObjectStatus(patientId);

            switch (patientStatus.DomainObjectStatus)
            {
                // An unknown patient gives NotFound, while merged and deleted patients give Gone.
                case DomainObjectStatus.None:
                    return OperationResult.Error(
                        OperationStatus.NotFound,
                        new OperationError(nameof(patientId), "No patient matches the provided id."));
                case DomainObjectStatus.Merged:
                    return OperationResult.Error(
                        OperationStatus.Gone,
                        new OperationError(nameof(patientId), "Patient has been merged."));
                case DomainObjectStatus.Deleted:
                    return OperationResult.Error(
                        OperationStatus.Gone,
                        new OperationError(nameof(patientId), "Patient has been deleted."));
                // Any other patient status counts as usable. A link already returned by
                // GetStaffUserPatient blocks a second one, and a new link always starts as Active.
                default:
                {
                    var staffUserPatient = this.userRepository.GetStaffUserPatient(homeUserId, patientId);
                    if (staffUserPatient != null)
                    {
                        return OperationResult.Error(
                            OperationStatus.InvalidOperation,
                            new OperationError(nameof(patientId), "The user is already associated to the patient."));
                    }

                    this.userRepository.AssociatePatient(homeUserId, patientId, StaffUserPatientAccessStatus.Active);
                    return OperationResult.Ok();
                }
            }
        }

        /// <summary>
        /// Uses the same user and patient checks as AssociateHomeUserToPatient through the two
        /// Verify helpers, then requires an existing link before any status change.
        /// </summary>
        public IOperationResult UpdatePatientAssociation(Guid homeUserId, Guid patientId, StaffUserPatientAccessStatus newStatus)
        {
            var result = this.VerifyUserIsValid(homeUserId);

            if (!result.Success)
            {
                return result;
            }

            result = this.VerifyPatientIsValid(patientId);

            if (!result.Success)
            {
                return result;
            }

            var staffUserPatient = this.userRepository.GetStaffUserPatient(homeUserId, patientId);
            if (staffUserPatient == null)
            {
                return OperationResult.Error(
                    OperationStatus.InvalidOperation,
                    new OperationError(nameof(patientId), "The user is not associated to the patient."));
            }

            var currentAccessStatus = staffUserPatient.AccessStatus;
            // Requesting the current status succeeds without any repository write.
            if (newStatus == currentAccessStatus)
            {
                return OperationResult.Ok();
            }

            // Only Active can be suspended
            if (currentAccessStatus == StaffUserPatientAccessStatus.Active &&
                newStatus != StaffUserPatientAccessStatus.Suspended)
            {
                return this.GetInvalidStatusUpdateResult(currentAccessStatus, newStatus);
            }

            // Only Suspended can be reset to Active.
            if (currentAccessStatus == StaffUserPatientAccessStatus.Suspended &&
                newStatus != StaffUserPatientAccessStatus.Active)
            {
                return this.GetInvalidStatusUpdateResult(currentAccessStatus, newStatus);
            }

            // Expired can only be suspended.
            if (currentAccessStatus == StaffUserPatientAccessStatus.Expired && 
                newStatus != StaffUserPatientAccessStatus.Suspended)
            {
                return this.GetInvalidStatusUpdateResult(currentAccessStatus, newStatus);
            }

            // Reactivation can only be done by an administrator
            var isAdminUpdate = newStatus == StaffUserPatientAccessStatus.Active;

            // isAdminUpdate is true whenever the target status is Active, for example Suspended to
            // Active. Active to Suspended and Expired to Suspended pass false. A current status
            // other than Active, Suspended or Expired is not restricted by the checks above.
            this.userRepository.UpdateAssociatePatientAccessStatus(homeUserId, patientId, newStatus, isAdminUpdate);

            return OperationResult.Ok();
        }

        /// <summary>
        /// Formats both statuses by enum name with the G specifier, giving for example "The status
        /// Active cannot be updated to Expired.". The error is keyed to newStatus, matching the
        /// query parameter name.
        /// </summary>
        private IOperationResult GetInvalidStatusUpdateResult(StaffUserPatientAccessStatus from, StaffUserPatientAccessStatus to)
        {
            return OperationResult.Error(
                OperationStatus.InvalidOperation,
                new OperationError("newStatus",
                    $"The status {from:G} cannot be updated to {to:G}."));
        }

        /// <summary>
        /// Applies the same checks and messages as the user part of AssociateHomeUserToPatient, and
        /// returns Ok only when the id names an existing home user.
        /// </summary>
        private IOperationResult VerifyUserIsValid(Guid homeUserId)
        {
            if (homeUserId == Guid.Empty)
            {
                return OperationResult.Error(OperationStatus.InvalidOperation, new OperationError(nameof(homeUserId), "A user id is required"));
            }

            var user = this.userRepository.Get(homeUserId, false);

            if (user == null)
            {
                return OperationResult.Error(
                    OperationStatus.NotFound,
                    new OperationError(nameof(homeUserId), "No user matches the provided id."));
            }

            if (user.Type != UserType.HomeUser)
            {
                return OperationResult.Error(
                    OperationStatus.InvalidOperation,
                    new OperationError(nameof(homeUserId), "The provided user is not a Home User."));
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Any patient status other than None, Merged or Deleted falls through to Ok.
        /// </summary>
        private IOperationResult VerifyPatientIsValid(Guid patientId)
        {
            if (patientId == Guid.Empty)
            {
                return OperationResult.Error(OperationStatus.InvalidOperation,
                    new OperationError(nameof(patientId), "A patient id is required"));
            }

            var patientStatus = this.patientRepository.GetObjectStatus(patientId);

            switch (patientStatus.DomainObjectStatus)
            {
                case DomainObjectStatus.None:
                    return OperationResult.Error(
                        OperationStatus.NotFound,
                        new OperationError(nameof(patientId), "No patient matches the provided id."));
                case DomainObjectStatus.Merged:
                    return OperationResult.Error(
                        OperationStatus.Gone,
                        new OperationError(nameof(patientId), "Patient has been merged."));
                case DomainObjectStatus.Deleted:
                    return OperationResult.Error(
                        OperationStatus.Gone,
                        new OperationError(nameof(patientId), "Patient has been deleted."));
            }

            return OperationResult.Ok();
        }
    }
}
