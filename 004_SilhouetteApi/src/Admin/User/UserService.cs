/*
 * Manages staff user accounts for the admin area: paged and single lookups, CSV export, creation,
 * update, deletion and status changes. Writes go through the user repository, and role and
 * access-group links are reconciled by diffing the requested ids against the ids currently stored.
 * Creation commits the user, roles and access groups in a database transaction and then sets the
 * password in the token service. If that later step fails, the new user is deleted again. Reads
 * and writes that return a user end in MapStaffUser, which overlays the stored role and
 * access-group ids on the mapped DTO. The CSV export streams users page by page and writes one
 * record per user of the requested type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Authorization;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Note;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using AutoMapper;
using CsvHelper;
using NodaTime;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.User
{
    using ExternalAuthenticationProvider = Silhouette.DataAccess.Domain.ExternalAuthenticationProvider;

    public partial class UserService : IUserService
    {
        /// <summary>
        /// Every dependency below is set once by the constructor and never reassigned, so the
        /// service holds no per-call state of its own.
        /// </summary>
        private readonly IStaffUserRepository userRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IUserValidator userValidator;
        private readonly IRecipientGroupRepository recipientGroupRepository;
        private readonly IAccessGroupRepository accessGroupRepository;
        private readonly IMapper mapper;
        private readonly IAuthorizationService authorizationService;
        private readonly ITokenServiceAdaptor tokenServiceAdaptor;
        private readonly IAuthorizationUpdateHandler authorizationUpdateHandler;
        private readonly IExternalAuthenticationProviderRepository extAuthProviderRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IHomeUserService homeUserService;
        private readonly IUnitRepository unitRepository;
        private readonly IDashboardRepository dashboardRepository;

        /// <summary>
        /// Each argument is null-checked, so a missing registration fails here with
        /// ArgumentNullException instead of later at first use.
        /// </summary>
        public UserService(IStaffUserRepository userRepository, IRoleRepository roleRepository, IUserValidator userValidator, IRecipientGroupRepository recipientGroupRepository, IAccessGroupRepository accessGroupRepository, IMapper mapper, IAuthorizationService authorizationService, ITokenServiceAdaptor tokenServiceAdaptor, IAuthorizationUpdateHandler authorizationUpdateHandler, IExternalAuthenticationProviderRepository extAuthProviderRepository, IAssessmentRepository assessmentRepository, IUnitRepository unitRepository, IHomeUserService homeUserService,IDashboardRepository dashboardRepository)
        {
            this.userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.userValidator = userValidator ?? throw new ArgumentNullException(nameof(userValidator));
            this.recipientGroupRepository = recipientGroupRepository ?? throw new ArgumentNullException(nameof(recipientGroupRepository));
            this.accessGroupRepository = accessGroupRepository ?? throw new ArgumentNullException(nameof(accessGroupRepository));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.tokenServiceAdaptor = tokenServiceAdaptor ?? throw new ArgumentNullException(nameof(tokenServiceAdaptor));
            this.authorizationUpdateHandler = authorizationUpdateHandler ?? throw new ArgumentNullException(nameof(authorizationUpdateHandler));
            this.extAuthProviderRepository = extAuthProviderRepository ?? throw new ArgumentNullException(nameof(extAuthProviderRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.homeUserService = homeUserService ?? throw new ArgumentNullException(nameof(homeUserService));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.dashboardRepository = dashboardRepository ?? throw new ArgumentNullException(nameof(dashboardRepository));
        }

        /// <summary>
        /// One page of users matching the filters, mapped as the user details routes show them.
        /// </summary>
        public IOperationResult<PaginatedDatasetResponse<UserDto>> Get(
            string query = null,
            Guid? roleId = null,
            Guid? accessGroupId = null,
            QueryParameter<Guid> emailRecipientGroupId = null,
            bool includeHomeUsers = true,
            int page = 0,
            int pageSize = Constants.DefaultPageSize)
        {
            // The helper turns the zero-based page and size into the fetch and offset values the
            // repository expects; the response below still reports the caller's own page and
            // pageSize.
            var pagination = PaginationHelper.GetFetchOffSet(page, pageSize);
            // ApiSettings.IsConnect is passed as the last filter argument, whereas the CSV export
            // passes false in that position.
            var users = this.userRepository.Get(pagination.Fetch, pagination.Offset, query, roleId, accessGroupId, emailRecipientGroupId, includeHomeUsers, ApiSettings.IsConnect);
            var userDtos = users.Dataset.Select(user => this.mapper.Map<UserDto>(user)).ToList();

            // TotalCount comes from the repository, so it counts every matching user and not only
            // the ones on this page.
            return OperationResult<PaginatedDatasetResponse<UserDto>>.Ok(new PaginatedDatasetResponse<UserDto>(userDtos, page, pageSize, users.TotalCount));
        }

        public IOperationResult<UserDto> Get(Guid id)
        {
            // A missing user gives NotFound; a found user is mapped through MapStaffUser so that
            // its role and access-group ids are filled in.
            StaffUser staffUser = this.userRepository.Get(id, false);
            if (staffUser == null)
            {
                return OperationResult<UserDto>.Error(OperationStatus.NotFound);
            }

            UserDto userDto = this.MapStaffUser(staffUser);

            return OperationResult<UserDto>.Ok(userDto);
        }

        public IOperationResult<List<UserListStaffUserDto>> GetStaffUserNames()
        {
            // Loads users through the static StaffUser.Select, then keeps only clinical users and
            // sorts them by the projected Name.
            var allUsers = StaffUser.Select(false);
            var results = allUsers
                .Where(u => u.Type == UserType.Clinical)
                .Select(UserListStaffUserDto.Create)
                .OrderBy(user => user.Name)
                .ToList();
            return OperationResult<List<UserListStaffUserDto>>.Ok(results);
        }
        
        public async Task<IOperationResult> GetCsv(Stream stream, UserType userType)
        {
            // GetAllUsers is a lazy iterator, so pages are fetched while ConvertToCsv writes rows,
            // not all before writing starts.
            var users = GetAllUsers(userType);
            await ConvertToCsv(stream, users, userType);
            return OperationResult.Ok();
        }

        private IEnumerable<StaffUserDetails> GetAllUsers(UserType userType)
        {
            // Pages of 1000 rows are read until one comes back short. For example, 2500 users
            // gives reads of 1000, 1000 and 500. With exactly 2000 users, a third read returns 0
            // rows and ends the loop.
            const int pageSize = 1000;
            int page = 0;
            bool loadedAllRows = false;

            while (!loadedAllRows)
            {
                var offset = page * pageSize;
                // The query is unfiltered and includes home users, so users of every type are
                // loaded and the userType filter is applied in memory below.
                var usersPage = userRepository.Get(pageSize, offset, string.Empty, null, null, null, true, false);

                // Computed before yielding, so the loop ends after the current page has been
                // handed out in full.
                loadedAllRows = usersPage.Dataset.Count < pageSize;
                foreach (var user in usersPage.Dataset)
                {
                    if (user.Type == userType)
                    {
                        yield return user;
                    }
                }

                page++;
            }
        }
        
        /// <summary>
        /// A null provider id is reported with the fixed local-user label. An id that matches no
        /// loaded provider yields null, which leaves an empty provider column.
        /// </summary>
        private string GetAuthProviderName(Guid? providerId, IEnumerable<ExternalAuthenticationProvider> allProviders)
        {
            if (providerId == null)
            {
                return "Silhouette Local User";
            }

            return allProviders.FirstOrDefault(p => p.Id == providerId)?.DisplayName;
        }
        
        /// <summary>
        /// Only ids found among the active assessment type versions produce names, so allowed types
        /// that are not in that list are left out of the export. The result is lazy and is
        /// enumerated when the record is written.
        /// </summary>
        private IEnumerable<string> GetAssessmentTypeNames(Guid userId, IReadOnlyList<AssessmentTypeVersion> allAssessmentTypes)
        {
            var atIds = userRepository.GetAllowedAssessmentTypes(userId);
            return allAssessmentTypes.Where(aat => atIds.Any(id => id == aat.Id)).Select(at => at.Name);
        }
        
        private async Task ConvertToCsv(Stream stream, IEnumerable<StaffUserDetails> users, UserType userType)
        {
            // The final true (leaveOpen) keeps the caller's stream open after the writer is
            // disposed, so it can still be read after this method returns.
            using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                using (CsvWriter csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false))
                {
                    // The header is written once, before the first row, and its columns follow the
                    // record class chosen for userType.
                    WriteCsvHeader(userType, csvWriter);
                    await csvWriter.NextRecordAsync(); 

                    // Assessment types and providers are loaded once and reused for every row,
                    // instead of being queried per user.
                    var activeAssessmentTypes = assessmentRepository.GetActiveAssessmentTypeVersions();
                    var allProviders = extAuthProviderRepository.Get();
                    
                    foreach (var user in users)
                    {
                        WriteCsvRecord(csvWriter, user, activeAssessmentTypes, allProviders);
                        await csvWriter.NextRecordAsync();
                    }
                }
            }

            // Runs after both writers are disposed, and so flushed, and rewinds the stream so the
            // caller reads the CSV from its start. The stream must therefore be seekable.
            stream.Seek(0, SeekOrigin.Begin);
        }
        
        private void WriteCsvRecord(CsvWriter csvWriter, 
                                    StaffUserDetails user,
                                    IReadOnlyList<AssessmentTypeVersion> allAssessmentTypes,
                                    IEnumerable<ExternalAuthenticationProvider> allProviders)
        {
            // Each row makes its own repository calls for user info and roles, so export cost
            // grows with the number of users.
            var userInfo = userRepository.GetUserInfo(user.StaffUserId);
            var roles = roleRepository.GetByUser(user.StaffUserId);
            
            if (user.Type == UserType.HomeUser)
            {
                var homeUserRecord = new HomeUserRecordCsv
                {
                    UserRecordCommon = new UserRecordCommonColumnsCsv(),
                    HomeUserRolePermissions = new HomeUserRolePermissionsColumnsCsv()
                };
                homeUserRecord.UserRecordCommon.SetProperties(user, roles, GetAuthProviderName(user.ExternalAuthenticationProviderId, allProviders));
                homeUserRecord.HomeUserRolePermissions.SetProperties(userInfo, GetAssessmentTypeNames(user.StaffUserId, allAssessmentTypes));
                // Blocks on the async associated-patients call with .Result and joins the patient
                // identifiers with "|" into one column.
                homeUserRecord.PatientAccess = string.Join("|", homeUserService.GetAssociatedPatients(user.StaffUserId).Result.AccessiblePatients.Select(p => p.Identifier));
                csvWriter.WriteRecord(homeUserRecord);
            }
            else if (user.Type == UserType.Clinical)
            {
                var clinicalUserRecord = new ClinicalUserRecordCsv
                {
                    UserRecordCommon = new UserRecordCommonColumnsCsv()
                    , UnitsAccessColumns = new UnitsAccessColumnsCsv()
                    , ClinicalUserRolePermissions = new ClinicalUserRolePermissionsColumnsCsv()
                };

                // A null credential is written as an empty string, not left null.
                clinicalUserRecord.MedicalCredentials = user.MedicalCredentials ?? String.Empty;
                
                clinicalUserRecord.UserRecordCommon.SetProperties(user, roles, GetAuthProviderName(user.ExternalAuthenticationProviderId, allProviders));

                var accessGroups = accessGroupRepository.GetByUser(user.StaffUserId);
                // Access group names are sorted so the same memberships always export in the same
                // order.
                clinicalUserRecord.AccessGroups = string.Join("|", accessGroups.OrderBy(ag => ag.Name).Select(ag => ag.Name));

                // Unit access
                bool hasAccessToAllUnits = userRepository.HasClinicalAccessToAllUnits(user.StaffUserId);
                // The visible-units query runs for every clinical user, but when the user has
                // access to all units its names are replaced by an empty set.
                var unitNames = unitRepository.GetClinicallyVisibleToUser(SilhouetteUserInfo.CreateForClinicalUser(user.StaffUserId)).Select(u => u.Name);
                clinicalUserRecord.UnitsAccessColumns.SetProperties(
                    hasAccessToAllUnits,
                    hasAccessToAllUnits ? new HashSet<string>() : unitNames);
               
                // Super admins get an empty role list and users with all-dashboard rights get an
                // empty dashboard list. The assignable-role and usable-dashboard queries are
                // skipped for them, since the conditional evaluates only one branch.
                bool isSuperAdmin = userInfo.UserRights.HasFlag(UserRights.CanAccessAdminSectionForAllAdminLevels);
                var availableRoleNames = isSuperAdmin ? Enumerable.Empty<string>() : roleRepository.GetAssignableClinicalRolesByUser(user.StaffUserId).Select(ar => ar.Name);
                
                bool hasAccessToAllDashboards = userInfo.ProductRights.HasFlag(ProductRights.AccessAllVisibleDashboards);
                var availableDashboardNames = hasAccessToAllDashboards ? 
                    Enumerable.Empty<string>() : 
                    dashboardRepository.GetUsableDashboardsByUser(user.StaffUserId).Select(d => d.Name);
                              
                clinicalUserRecord.ClinicalUserRolePermissions.SetProperties(userInfo,
                                                                             GetAssessmentTypeNames(user.StaffUserId, allAssessmentTypes),
                                                                             availableRoleNames,
                                                                             availableDashboardNames);

                csvWriter.WriteRecord(clinicalUserRecord);

            }
        }

        /// <summary>
        /// Any type other than HomeUser gets the clinical header.
        /// </summary>
        private static void WriteCsvHeader(UserType userType, CsvWriter csvWriter)
        {
            if (userType == UserType.HomeUser)
            {
                csvWriter.WriteHeader<HomeUserRecordCsv>();
            }
            else
            {
                csvWriter.WriteHeader<ClinicalUserRecordCsv>();
            }
        }

        public async Task<IOperationResult<UserDto>> CreateAsync(UserDto userDto)
        {
            if (userDto == null)
            {
                // A null DTO is rejected before the validator runs.
                return OperationResult<UserDto>
                    .Error(OperationStatus.BadRequest, new OperationError(nameof(userDto), "Please provided a User to create."));
            }

            var validationErrors = this.userValidator.CanCreate(userDto);
            if (validationErrors.Any())
            {
                return OperationResult<UserDto>.Error(OperationStatus.BadRequest, validationErrors.ToArray());
            }

            // Stays null until Create returns. The catch block uses this to decide whether a user
            // row must be deleted and which field the error names.
            StaffUser createdUser = null;
            try
            {
                //Create staff user object within a transaction (to prevent orphaned data in the event of failure)
                using (DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
                {
                    // New users are always created as Clinical here, whatever type the DTO
                    // carries.
                    createdUser = this.userRepository.Create(
                        userDto.UserName,
                        userDto.FirstName,
                        userDto.MiddleName,
                        userDto.LastName,
                        userDto.PhoneNumber,
                        userDto.Email,
                        userDto.Status,
                        UserType.Clinical,
                        userDto.MedicalCredentials
                    );

                    // Passing empty current sets makes every requested role and access group an
                    // addition, after the assignable filters have run.
                    this.SetRolesForUser(createdUser, userDto.RoleIds, Array.Empty<Guid>());
                    this.SetAccessGroupsForUser(createdUser.Id, userDto.AccessGroups, Array.Empty<Guid>());

                    transaction.Commit();
                }

                // Update password in token service (outside of transaction because their database is separate)
                await this.tokenServiceAdaptor.SetPassword(createdUser.Id, userDto.Password, userDto.ForcePasswordChange, true);
            }
            catch (Exception e)
            {
                // If the user was created but the password step, or any later step, threw, the
                // user is deleted again so no account is left without a password. The error is
                // keyed "Password" in that case and "userDto" when Create itself failed.
                if (createdUser != null)
                {
                    this.userRepository.Delete(createdUser.Id);
                }
                return OperationResult<UserDto>.Error(OperationStatus.BadRequest, new OperationError(createdUser != null ? "Password" : nameof(userDto), e.Message));
            }

            // Mapped only after the password is set, so a returned user always has a password set
            // in the token service.
            var mappedStaffUser = this.MapStaffUser(createdUser);
            return OperationResult<UserDto>.Ok(mappedStaffUser);
        }

        /// <summary>
        /// Checks run in a fixed order: missing DTO, missing Id, unknown user (NotFound), no
        /// resource access (Unauthenticated), external authentication shortcut, then validation.
        /// Only after all of them does anything get written.
        /// </summary>
        public IOperationResult<UserDto> Update(UserDto userDto)
        {
            if (userDto == null)
            {
                return OperationResult<UserDto>
                    .Error(OperationStatus.BadRequest, new OperationError("userDto", "Please provided a User to update."));
            }

            if (!userDto.Id.HasValue)
            {
                return OperationResult<UserDto>
                    .Error(OperationStatus.BadRequest, new OperationError("Id", "An Id must be provided to update a User."));
            }

            StaffUser existingUser = this.userRepository.Get(userDto.Id.Value);
            if (existingUser == null)
            {
                return OperationResult<UserDto>.Error(OperationStatus.NotFound);
            }

            if (!this.authorizationService.HasAccessToResource(ResourceType.StaffUser, existingUser.Id))
            {
                return OperationResult<UserDto>.Error(OperationStatus.Unauthenticated,
                    new OperationError("User", $"User does not have rights to update StaffUser '{existingUser.Id}'."));
            }

            // If the StaffUser is externally authenticated, they can only update medical credentials
            if (existingUser.ExternalAuthenticationProviderId != null)
            {
                // Externally authenticated users bypass the validator, and every field except
                // MedicalCredentials is ignored.
                return this.UpdateMedicalCredentials(existingUser.Id, userDto.MedicalCredentials);
            }

            var validationErrors = this.userValidator.CanUpdate(userDto);
            if (validationErrors.Any())
            {
                return OperationResult<UserDto>.Error(OperationStatus.BadRequest, validationErrors.ToArray());
            }

            StaffUser updatedUser;
            using (DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                updatedUser = this.userRepository.Update(
                        userDto.Id.Value,
                        userDto.UserName,
                        userDto.FirstName,
                        userDto.MiddleName,
                        userDto.LastName,
                        userDto.PhoneNumber,
                        userDto.Email,
                        userDto.ForcePasswordChange,
                        userDto.Status,
                        existingUser.Type,
                        userDto.MedicalCredentials
                    );

                // Current roles and access groups are read inside the transaction and diffed
                // against the request, so only the differences are written.
                var currentRoleIds = roleRepository.GetByUser(existingUser.Id);
                this.SetRolesForUser(existingUser, userDto.RoleIds, currentRoleIds.Select(g => g.Id).ToArray());

                var currentAccessGroups = accessGroupRepository.GetByUser(existingUser.Id);
                this.SetAccessGroupsForUser(existingUser.Id, userDto.AccessGroups, currentAccessGroups.Select(a => a.Id).ToArray());

                transaction.Commit();
            }

            var mappedStaffUser = this.MapStaffUser(updatedUser);
            return OperationResult<UserDto>.Ok(mappedStaffUser);
        }

        /// <summary>
        /// Called from Update and directly. It reloads the user itself, so it does not depend on
        /// checks made by a caller.
        /// </summary>
        public IOperationResult<UserDto> UpdateMedicalCredentials(Guid staffUserId, string medicalCredentials)
        {
            StaffUser existingUser = this.userRepository.Get(staffUserId, false);
            if (existingUser == null)
            {
                return OperationResult<UserDto>.Error(OperationStatus.NotFound);
            }

            // Home user cannot have any medical credentials
            if (existingUser.Type == UserType.HomeUser)
            {
                return OperationResult<UserDto>.Error(OperationStatus.Unauthenticated,
                    new OperationError("Home user", $"User does not have rights to update the medical credentials."));
            }

            // The repository call returns the updated user, which is then mapped with its current
            // roles and access groups.
            StaffUser updatedUser = this.userRepository.UpdateMedicalCredentials(existingUser.Id, medicalCredentials);

            var mappedStaffUser = this.MapStaffUser(updatedUser);
            return OperationResult<UserDto>.Ok(mappedStaffUser);
        }

        /// <summary>
        /// Removals are current minus requested and additions are requested minus current. Example:
        /// current {A,B}, requested {B,C} removes A and adds C. A null request counts as empty, so
        /// it removes every current role that survives the filter.
        /// </summary>
        private void SetRolesForUser(StaffUser user, Guid[] newStaffGroupIds, Guid[] currentStaffGroups)
        {
            newStaffGroupIds = newStaffGroupIds ?? Array.Empty<Guid>();
            if (user.Type == UserType.Clinical)
            {
                // Clinical requests are first passed through FilterNewClinicalRoleIdsByAssignable
                // together with the current ids, so the diff below works on the filtered ids.
                newStaffGroupIds = this.FilterNewClinicalRoleIdsByAssignable(newStaffGroupIds, currentStaffGroups);
            }

            var removeStaffGroupList = currentStaffGroups.Except(newStaffGroupIds).ToList();
            // Add new role associations for user
            var newStaffGroupList = newStaffGroupIds.Except(currentStaffGroups);
            foreach (var sg in removeStaffGroupList)
            {
                this.roleRepository.RemoveUserFromRole(sg, user.Id);
            }

            foreach (Guid sgid in newStaffGroupList)
            {
                this.roleRepository.AddStaffUserToRole(sgid, user.Id);
            }

            // Roles have changed so we must refresh claims incase this user is refreshed
            if (removeStaffGroupList.Any() || newStaffGroupList.Any())
            {
                this.authorizationUpdateHandler.RefreshClaims();
            }
        }
        /// <summary>
        /// Same diff as for roles, but the assignable filter applies to every user type and no
        /// claims refresh follows.
        /// </summary>
        private void SetAccessGroupsForUser(Guid staffUserId, Guid[] newAccessGroupIds, Guid[] currentAccessGroups)
        {
            newAccessGroupIds = newAccessGroupIds ?? Array.Empty<Guid>();
            newAccessGroupIds = this.FilterAccessGroupIdsByAssignable(newAccessGroupIds, currentAccessGroups);

            var removeAccessGroupList = currentAccessGroups.Except(newAccessGroupIds).ToList();
            // Add new access group associations for user
            var newAccessGroupList = newAccessGroupIds.Except(currentAccessGroups);
            foreach (var accessGroupId in removeAccessGroupList)
            {
                this.accessGroupRepository.RemoveUserFromAccessGroup(accessGroupId, staffUserId);
            }

            foreach (Guid accessGroupId in newAccessGroupList)
            {
                this.accessGroupRepository.AddUserToAccessGroup(accessGroupId, staffUserId);
            }
        }

        public IOperationResult Delete(Guid id)
        {
            // Delete checks run in order: existence, resource access, then the validator's
            // CanDelete rules.
            StaffUser existingUser = this.userRepository.Get(id, false);
            if (existingUser == null)
            {
                return OperationResult<UserDto>.Error(OperationStatus.NotFound);
            }

            if (!this.authorizationService.HasAccessToResource(ResourceType.StaffUser, id))
            {
                return OperationResult<UserDto>.Error(OperationStatus.Unauthenticated,
                    new OperationError("User", $"User does not have rights to delete StaffUser '{id}'."));
            }

            var validationErrors = this.userValidator.CanDelete(existingUser);
            if (validationErrors.Any())
            {
                return OperationResult.Error(OperationStatus.BadRequest, validationErrors.ToArray());
            }

            // The user is removed only after all three checks pass.
            this.userRepository.Delete(id);

            return OperationResult.Ok();
        }

        public IOperationResult SetLastNetworkForUser(Guid staffUserId, Guid networkConfigurationId)
        {
            // Stores the network without checking that the user exists.
            this.userRepository.SetLastNetworkForUser(staffUserId, networkConfigurationId);
            return OperationResult.Ok();
        }

        public IOperationResult<int> GetEmailRecipientGroupCount(Guid staffUserId)
        {
            // A missing user gives NotFound rather than a count of 0.
            var user = this.userRepository.Get(staffUserId);
            if (user == null)
            {
                return OperationResult<int>.Error(OperationStatus.NotFound);
            }
            
            var recipientGroupCount = this.recipientGroupRepository.GetRecipientGroupCountForStaffUser(staffUserId);
            return OperationResult<int>.Ok(recipientGroupCount);
        }
        
        public IOperationResult UpdateUserStatus(Guid staffUserId, StaffUserStatus status)
        {
            // Same existence and access checks as Delete, then only the status is changed.
            StaffUser existingUser = this.userRepository.Get(staffUserId, false);
            if (existingUser == null)
            {
                return OperationResult.Error(OperationStatus.NotFound);
            }

            if (!this.authorizationService.HasAccessToResource(ResourceType.StaffUser, staffUserId))
            {
                return OperationResult<UserDto>.Error(OperationStatus.Unauthenticated,
                    new OperationError("User", $"User does not have rights to update StaffUser '{staffUserId}'."));
            }
            
            this.userRepository.UpdateUserStatus(staffUserId, status);

            return OperationResult.Ok();
        }

        /// <summary>
        /// The mapper's output is overwritten with the stored access-group and role ids, so the DTO
        /// reflects the database and not the mapper's handling of those collections.
        /// </summary>
        private UserDto MapStaffUser(StaffUser user)
        {
            var accessGroups = this.accessGroupRepository.GetByUser(user.Id);
            var roles = this.roleRepository.GetByUser(user.Id);

            UserDto userDto = this.mapper.Map<UserDto>(user);
            userDto.AccessGroups = accessGroups.Select(accessGroup => accessGroup.Id).ToArray();
            userDto.RoleIds = roles.Select(staffGroup => staffGroup.Id).ToArray();

            return userDto;
        }

        /// <summary>
        /// The tag is the latest user update time as Unix ticks in invariant culture. It changes
        /// whenever any user's most recent update time moves. A null time (no update time recorded)
        /// gives NotFound.
        /// </summary>
        public OperationResult<string> GetETag()
        {
            var mostRecentUpdatedUserItem = StaffUser.GetMostRecentUpdateTime();
            if (mostRecentUpdatedUserItem == null)
            {
                return OperationResult<string>.Error(OperationStatus.NotFound);
            }

            return OperationResult<string>.Ok(mostRecentUpdatedUserItem.Value.ToUnixTimeTicks().ToString(CultureInfo.InvariantCulture));
        }
    }
}
