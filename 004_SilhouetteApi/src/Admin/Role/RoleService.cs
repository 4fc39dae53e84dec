/*
 * Manages roles: reading one role or a page of them, listing the roles the current staff user may
 * assign, exporting all roles of one user type as CSV, returning the rights catalogue, and
 * creating, updating and deleting roles. Create and Update run the validator first. They then turn
 * the DTO's settings into rights values through RoleMapper and write the role plus its external
 * provider key mappings inside one ReadCommitted transaction. Afterwards they map the stored role
 * back to a DTO. Map with navigation properties pulls user counts and mapping ids from several
 * repositories. Only Update asks the authorization handler to refresh claims.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using Silhouette.Api.Authorization;
using Silhouette.Api.Config;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using Silhouette.Common.OperationHandling;
using Silhouette.Shared;
using OperationStatus = Silhouette.Common.OperationHandling.OperationStatus;



namespace Silhouette.Api.Admin.Role
{
    using ExternalAuthenticationProvider = Silhouette.DataAccess.Domain.ExternalAuthenticationProvider;

    using Role = Silhouette.DataAccess.Domain.Role;

    public class RoleService : IRoleService
    {
        private readonly IApplicationSettings applicationSettings;

        private readonly IRoleRepository roleRepository;

        private readonly IStaffUserRepository userRepository;

        /// <summary>
        /// Consulted before Delete, Update and Create; an empty error list is what lets each of
        /// them proceed.
        /// </summary>
        private readonly IRoleValidator groupValidator;

        private readonly IExternalAuthenticationProviderRepository authenticationProviderRepository;

        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        
        private readonly IAssessmentRepository assessmentRepository;

        /// <summary>
        /// Called only at the end of a successful Update, after the transaction has committed and
        /// the result has been mapped.
        /// </summary>
        private readonly IAuthorizationUpdateHandler authorizationUpdateHandler;

        private readonly IDashboardRepository dashboardRepository;

        public RoleService(
            IApplicationSettings applicationSettings,
            IRoleRepository groupRepository,
            IStaffUserRepository userRepository,
            IRoleValidator roleValidator,
            IExternalAuthenticationProviderRepository authenticationProviderRepository,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IAssessmentRepository assessmentRepository,
            IAuthorizationUpdateHandler authorizationUpdateHandler,
            IDashboardRepository dashboardRepository)
        {
            // Every dependency is required; a null for any of them throws at construction rather
            // than on first use.
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(paramName: nameof(applicationSettings));
            this.roleRepository = groupRepository ?? throw new ArgumentNullException(paramName: nameof(groupRepository));
            this.userRepository = userRepository ?? throw new ArgumentNullException(paramName: nameof(userRepository));
            this.groupValidator = roleValidator ?? throw new ArgumentNullException(paramName: nameof(roleValidator));
            this.authenticationProviderRepository = authenticationProviderRepository ?? throw new ArgumentNullException(paramName: nameof(authenticationProviderRepository));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(paramName: nameof(claimsPrincipalProvider));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(paramName: nameof(assessmentRepository));
            this.authorizationUpdateHandler = authorizationUpdateHandler ?? throw new ArgumentNullException(paramName: nameof(authorizationUpdateHandler));
            this.dashboardRepository = dashboardRepository ?? throw new ArgumentNullException(paramName: nameof(dashboardRepository));
        }

        /// <summary>
        /// Returns NotFound when the repository yields null; otherwise maps with navigation
        /// properties, so the DTO carries the associated-user flag, provider keys and mapping id
        /// lists.
        /// </summary>
        public IOperationResult<RoleDto> Get(Guid id)
        {
            Role group = this.roleRepository.Get(id);

            if (group == null)
            {
                return OperationResult<RoleDto>.Error(OperationStatus.NotFound);
            }

            RoleDto groupDto = this.Map(group, true);

            return OperationResult<RoleDto>.Ok(groupDto);
        }

        /// <summary>
        /// PaginationHelper turns page and pageSize into an offset and fetch count; a null page
        /// from the repository becomes an empty list.
        /// </summary>
        public IOperationResult<IList<RoleDto>> Get(int page, int pageSize)
        {
            var fetchOffSet = PaginationHelper.GetFetchOffSet(page, pageSize);

            var groups = this.roleRepository.Get(fetchOffSet.Offset, fetchOffSet.Fetch) ?? new List<Role>();

            // The single-argument Map skips navigation properties, so listed DTOs have null
            // mapping lists and the associated-user flag false.
            List<RoleDto> groupDtos = groups.Select(this.Map).ToList();

            return OperationResult<IList<RoleDto>>.Ok(groupDtos);
        }

        /// <summary>
        /// The clinical roles that the current user's roles may assign to others.
        /// </summary>
        public IOperationResult<IList<RoleDto>> GetAssignableRoles()
        {
            // A principal without a staff user id gets Unauthorized before any role lookup.
            Guid? staffUserId = this.claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                return OperationResult<IList<RoleDto>>.Error(OperationStatus.Unauthorized);
            }

            // The repository decides which roles are assignable for this user; results are mapped
            // without navigation properties.
            var roles = this.roleRepository.GetAssignableClinicalRolesByUser(staffUserId.Value);

            return OperationResult<IList<RoleDto>>.Ok(roles.Select(this.Map).ToList());
        }

        /// <summary>
        /// Always returns Ok once writing completes; the stream is left open and rewound to its
        /// start for the caller.
        /// </summary>
        public async Task<IOperationResult> GetCsv(Stream stream, UserType userType)
        {
            // All roles are fetched in one call (offset 0, fetch Int32.MaxValue) and filtered by
            // type in memory; the Where is deferred and is enumerated again for each
            // assignable-role name lookup.
            IEnumerable<Role> roles = this.roleRepository.Get(0, Int32.MaxValue).Where(r => r.Type == userType);

            await this.ConvertToCsv(stream, roles, userType);

            return OperationResult.Ok();
        }

        private async Task ConvertToCsv(Stream stream, IEnumerable<Role> roles, UserType userType)
        {
            // The StreamWriter is created with leaveOpen true, so disposing it does not close the
            // caller's stream; the CsvWriter's leaveOpen false lets its disposal flush and dispose
            // the StreamWriter.
            using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            using (CsvWriter csvWriter = new CsvWriter(streamWriter, System.Globalization.CultureInfo.InvariantCulture, false))
            {
                // These lookups are loaded once per export and reused for every row; the provider
                // list also drives the header's extra columns.
                var extProviders = this.authenticationProviderRepository.Get();
                var assessmentTypeVersions = this.assessmentRepository.GetActiveAssessmentTypeVersions();
                var dashboards = this.dashboardRepository.GetDashboards();


                // The header row must be finished with NextRecordAsync before any record is
                // written, or the first record would share its line.
                WriteCsvHeader(csvWriter, extProviders, userType);
                await csvWriter.NextRecordAsync();

                foreach (var role in roles)
                {

                    // Loads navigation properties for each role, so every exported row costs
                    // several repository calls.
                    var roleDto = this.Map(role, loadNavigationProperties: true);

                    // Ids are resolved to display names and any id without a match is dropped.
                    // Assignable roles only resolve against roles of the exported type, so roles
                    // of another type vanish from the list. Assessment ids match the first active
                    // version with that AssessmentTypeId. Only dashboard names are sorted: ids for
                    // "Wounds" and "Beds" export as "Beds", "Wounds". Provider ids keep the order
                    // of extProviders, the same list the header's provider names came from.
                    var miscCsvParams = new MiscCsvParams
                    {
                        AssignableRoleNames = roleDto.AssignableRoleIds
                            .Select(roleId => roles.FirstOrDefault(id => id.Id == roleId)?.Name)
                            .Where(name => name != null)
                            .ToList(),
                        CreateAssessmentNames = roleDto.AssessmentTypeIds
                            .Select(id => assessmentTypeVersions.FirstOrDefault(atv => atv.AssessmentTypeId == id)?.Name)
                            .Where(name => name != null)
                            .ToList(),
                        UsableDashboardNames = roleDto.DashboardIds
                            .Select(dashboardId => dashboards.FirstOrDefault(x => x.Id == dashboardId)?.Name)
                            .Where(name => name != null)
                            .OrderBy(name => name)
                            .ToList(),
                        ExternalAuthenticationProviderIds = extProviders.Select(eap => eap.Id)
                    };

                    WriteCsvRecord(csvWriter, roleDto, role, miscCsvParams);
                    await csvWriter.NextRecordAsync();
                }
            }

            // Runs after both writers are disposed, so the buffered output has been flushed before
            // rewinding; a stream that cannot seek throws NotSupportedException here.
            stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Clinical gets the clinical record columns and every other type gets the home-user
        /// columns; one column per external provider name follows either way.
        /// </summary>
        private static void WriteCsvHeader(CsvWriter csvWriter, IReadOnlyList<ExternalAuthenticationProvider> extProviders, UserType userType)
        {
            if (userType == UserType.Clinical)
            {
                csvWriter.WriteHeader<ClinicalUserRoleRecordCsv>();
            }
            else
            {
                csvWriter.WriteHeader<HomeUserRoleRecordCsv>();
            }

            ExternalAuthProviderInfoCsvWriter.WriteExternalAuthProviderNames(csvWriter, extProviders);
        }
        
        /// <summary>
        /// Clinical and HomeUser roles each get a typed row; a role of any other type writes no
        /// typed columns, only the provider key fields.
        /// </summary>
        private static void WriteCsvRecord(CsvWriter csvWriter, RoleDto roleDto, Role role, MiscCsvParams miscParams)
        {
            if (role.Type == UserType.Clinical)
            {
                ClinicalUserRoleRecordCsv csvRow = new ClinicalUserRoleRecordCsv()
                {
                    CommonColumnsCsv = new CommonColumnsCsv(),
                    ClinicalUserRolePermissionsColumnsCsv = new ClinicalUserRolePermissionsColumnsCsv(),
                };

                csvRow.CommonColumnsCsv.SetProperties(roleDto.Name, roleDto.Description);
                // Clinical rows carry assessment, assignable-role and dashboard names, while
                // home-user rows below carry only assessment names.
                csvRow.ClinicalUserRolePermissionsColumnsCsv.SetProperties(role, miscParams.CreateAssessmentNames,
                    miscParams.AssignableRoleNames, miscParams.UsableDashboardNames);
                csvWriter.WriteRecord(csvRow);
            }
            else if (role.Type == UserType.HomeUser)
            {
                HomeUserRoleRecordCsv csvRow = new HomeUserRoleRecordCsv()
                {
                    CommonColumnsCsv = new CommonColumnsCsv(),
                    HomeUserRolePermissionsColumnsCsv = new HomeUserRolePermissionsColumnsCsv(),
                };

                csvRow.CommonColumnsCsv.SetProperties(roleDto.Name, roleDto.Description);
                csvRow.HomeUserRolePermissionsColumnsCsv.SetProperties(role, miscParams.CreateAssessmentNames);
                csvWriter.WriteRecord(csvRow);
            }
            
            // Provider key fields are appended to the same row after the typed columns, one per
            // provider id in header order.
            ExternalAuthProviderInfoCsvWriter.WriteExternalAuthProviderKeys(csvWriter, 
                miscParams.ExternalAuthenticationProviderIds, roleDto.ExternalAuthenticationProviderKeys);
        }

        /// <summary>
        /// Each RoleMapper call is given null instead of a role's stored rights value; no
        /// repository is read.
        /// </summary>
        public IOperationResult<RightsDto> GetRights()
        {
            var silhouetteRights = RoleMapper.MapSilhouetteRights(null);
            var patientRights = RoleMapper.MapPatientRights(null);
            var woundsRights = RoleMapper.MapWoundsRights(null);
            var assessmentRights = RoleMapper.MapAssessmentRights(null);
            var userRights = RoleMapper.MapUsersRights(null);
            var unitRights = RoleMapper.MapUnitRights(null);
            var administrationRights = RoleMapper.MapAdministrationRights(null);

            var rightsDto = new RightsDto
            {
                SilhouetteRights = silhouetteRights,
                PatientRights = patientRights,
                WoundsRights = woundsRights,
                AssessmentRights = assessmentRights,
                UsersRights = userRights,
                UnitRights = unitRights,
                AdministrationRights = administrationRights
            };

            return OperationResult<RightsDto>.Ok(rightsDto);
        }

        /// <summary>
        /// Deletes the given staff group
        /// </summary>
        /// <param name="id">The id of the staff group to delete.</param>
        /// <returns>
        /// The result of the deletion.
        /// </returns>
        public IOperationResult Delete(Guid id)
        {
            // Existence is checked before validation, so an unknown id returns NotFound even if
            // the validator would also object.
            Role roleToDelete = this.roleRepository.Get(id);

            if (roleToDelete == null)
            {
                return OperationResult<RoleDto>.Error(status: OperationStatus.NotFound);
            }

            // Any validator error blocks the delete and all errors are returned together as
            // ValidationError.
            IReadOnlyList<OperationError> operationErrors = this.groupValidator.CanDelete(id);
            if (operationErrors.Any())
            {
                return OperationResult.Error(status: OperationStatus.ValidationError, errors: operationErrors.ToArray());
            }

            this.roleRepository.Delete(id);

            return OperationResult.Ok();
        }

        public IOperationResult<RoleDto> Update(RoleDto roleDto)
        {
            // Checks run in this order: null DTO, missing Id, unknown role, changed Type, then the
            // validator; the first failure returns.
            if (roleDto == null)
            {
                return OperationResult<RoleDto>.Error(OperationStatus.ValidationError, new OperationError(nameof(roleDto), "Please provided a Staff Group to update."));
            }

            if (roleDto.Id == null)
            {
                return OperationResult<RoleDto>.Error(OperationStatus.ValidationError, new OperationError(nameof(roleDto.Id), "An Id must be provided to update a Staff Group."));
            }

            Role groupToUpdate = this.roleRepository.Get(roleDto.Id.Value);

            if (groupToUpdate == null)
            {
                return OperationResult<RoleDto>.Error(OperationStatus.NotFound);
            }

            // A role's type is fixed at creation; the repository Update takes no type argument.
            if (roleDto.Type != groupToUpdate.Type)
            {
                return OperationResult<RoleDto>.Error(status: OperationStatus.ValidationError, error: new OperationError(nameof(roleDto.Type), "An update cannot change the type of a Staff Group."));
            }

            IReadOnlyList<OperationError> operationErrors = this.groupValidator.CanUpdate(roleDto);
            if (operationErrors.Any())
            {
                return OperationResult<RoleDto>.Error(status: OperationStatus.ValidationError, errors: operationErrors.ToArray());
            }

            // Each rights group is derived from the DTO by RoleMapper before the transaction
            // opens.
            var productRights = RoleMapper.GetProductRights(roleDto);
            var patientRights = RoleMapper.GetPatientRights(roleDto);
            var userRights = RoleMapper.GetUserRights(roleDto);
            var organizationRights = RoleMapper.GetOrganizationRights(roleDto);
            var unitRights = RoleMapper.GetUnitRights(roleDto);
            var woundRights = RoleMapper.GetWoundRights(roleDto);
            var assessmentRights = RoleMapper.GetAssessmentRights(roleDto);
            var orderRights = RoleMapper.GetOrderRights(roleDto);
            var imagingRights = RoleMapper.GetImagingRights(roleDto);

            Role updatedRole;
            RoleDto updatedGroup;
            // Commit is reached only if both the role write and the provider key sync return
            // without throwing.
            using (DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                updatedRole = this.roleRepository.Update(
                    roleDto.Id.Value,
                    roleDto.Name,
                    roleDto.Description,
                    productRights,
                    patientRights,
                    userRights,
                    organizationRights,
                    unitRights,
                    woundRights,
                    assessmentRights,
                    orderRights,
                    imagingRights,
                    roleDto.AssessmentTypeIds,
                    roleDto.AssignableRoleIds,
                    roleDto.DashboardIds);

                // Keys are synced against the id returned by the repository, inside the same
                // transaction as the role update.
                CreateAndUpdateExternalProviderKeys(updatedRole.Id, roleDto.ExternalAuthenticationProviderKeys);

                transaction.Commit();
            }

            // Mapping happens after the transaction so it reads the committed role and its
            // mappings; claims are refreshed only after that succeeds.
            updatedGroup = this.Map(updatedRole, true);
            authorizationUpdateHandler.RefreshClaims();
            return OperationResult<RoleDto>.Ok(updatedGroup);
        }

        public IOperationResult<RoleDto> Create(RoleDto roleDto)
        {
            // Validation is the only gate before writing; any error returns ValidationError
            // carrying every error.
            IReadOnlyList<OperationError> operationErrors = this.groupValidator.CanCreate(roleDto);
            if (operationErrors.Any())
            {
                return OperationResult<RoleDto>.Error(status: OperationStatus.ValidationError, errors: operationErrors.ToArray());
            }

            var productRights = RoleMapper.GetProductRights(roleDto);
            var patientRights = RoleMapper.GetPatientRights(roleDto);
            var userRights = RoleMapper.GetUserRights(roleDto);
            var organizationRights = RoleMapper.GetOrganizationRights(roleDto);
            var unitRights = RoleMapper.GetUnitRights(roleDto);
            var woundRights = RoleMapper.GetWoundRights(roleDto);
            var assessmentRights = RoleMapper.GetAssessmentRights(roleDto);
            var orderRights = RoleMapper.GetOrderRights(roleDto);
            var imagingRights = RoleMapper.GetImagingRights(roleDto);

            Role newRole;
            RoleDto newRoleDto;
            using (DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Type is stored only here, at creation, alongside the same rights groups and
                // mapping id lists that Update takes.
                newRole = this.roleRepository.Create(
                    roleDto.Name,
                    roleDto.Description,
                    productRights,
                    patientRights,
                    userRights,
                    organizationRights,
                    unitRights,
                    woundRights,
                    assessmentRights,
                    orderRights,
                    imagingRights,
                    roleDto.AssessmentTypeIds,
                    roleDto.AssignableRoleIds,
                    roleDto.DashboardIds,
                    roleDto.Type);

                // The new role's id comes from the repository, so provider keys can only be
                // attached after Create returns.
                CreateAndUpdateExternalProviderKeys(newRole.Id, roleDto.ExternalAuthenticationProviderKeys);

                transaction.Commit();
            }

            // Unlike Update, creation does not trigger a claims refresh.
            newRoleDto = this.Map(newRole, true);

            return OperationResult<RoleDto>.Ok(newRoleDto);
        }

        /// <summary>
        /// Makes the stored provider key rows for a role equal the wanted set, matching on provider
        /// id plus key. Example: existing (P1,"a"),(P2,"b") and wanted (P1,"a"),(P2,"c") deletes
        /// (P2,"b"), creates (P2,"c") and keeps (P1,"a"). A null wanted list becomes empty, which
        /// deletes every existing row.
        /// </summary>
        private void CreateAndUpdateExternalProviderKeys(Guid roleId, 
            List<ExternalAuthenticationProviderKeyDto> wantedProviderKeys)
        {
            wantedProviderKeys = wantedProviderKeys ?? new List<ExternalAuthenticationProviderKeyDto>();
            // Read once before any deletion; the creation loop checks wanted pairs against these
            // rows, so two identical wanted pairs that do not already exist are both created.
            var existingMapping = this.authenticationProviderRepository.GetProviderRoleMapping(roleId);

            foreach (var authenticationProviderKeyRow in existingMapping)
            {
                var stillWantedKey = wantedProviderKeys
                    .FirstOrDefault(p => p.ExternalAuthenticationProviderId ==
                                         authenticationProviderKeyRow.ExternalAuthenticationProviderId
                                         && p.Key == authenticationProviderKeyRow.Key);

                if (stillWantedKey == null)
                {
                    this.authenticationProviderRepository.DeleteProviderRoleMapping(authenticationProviderKeyRow.Id);
                }
            }

            foreach (var wanted in wantedProviderKeys)
            {
                if (!existingMapping.Any(p =>
                        p.ExternalAuthenticationProviderId == wanted.ExternalAuthenticationProviderId
                        && p.Key == wanted.Key))
                {
                    this.authenticationProviderRepository.CreateProviderRoleMapping(wanted.ExternalAuthenticationProviderId, roleId, wanted.Key);
                }
            }
        }

        /// <summary>
        /// Used as a method group in Select; never loads navigation properties.
        /// </summary>
        private RoleDto Map(Role group)
        {
            return this.Map(group, loadNavigationProperties: false);
        }

        /// <summary>
        /// Throws on a null role. Without navigation properties the four lists stay null and
        /// hasAssociatedUsers stays false.
        /// </summary>
        private RoleDto Map(Role group, bool loadNavigationProperties)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            List<ExternalAuthenticationProviderKeyDto> extProviderKeys = null;
            List<Guid> assessmentTypeIds = null;
            List<Guid> assignableRoles = null;
            List<Guid> dashboardIds = null;

            bool hasAssociatedUsers = false;
            if (loadNavigationProperties)
            {
                // True when at least one user is counted for this role; zero users gives false.
                hasAssociatedUsers = this.userRepository.CountByRole(group.Id) > 0;

                var extProviderKeyRows = this.authenticationProviderRepository.GetProviderRoleMapping(group.Id);

                extProviderKeys = extProviderKeyRows.Select(k => new ExternalAuthenticationProviderKeyDto
                {
                    ExternalAuthenticationProviderId = k.ExternalAuthenticationProviderId,
                    Key = k.Key
                }).ToList();
                // Only the assessment-type lookup tolerates a null result, in which case
                // assessmentTypeIds stays null.
                assessmentTypeIds = this.roleRepository.GetRoleAssessmentTypes(@group.Id)?.Select(mapping => mapping.Row.assessmentTypeFk).ToList();
                assignableRoles = this.roleRepository.GetRoleAssignableRoles(@group.Id).Select(role =>  role.AssignedRoleId).ToList();
                dashboardIds = this.roleRepository.GetRoleDashboards(@group.Id).Select(mapping => mapping.DashboardFk).ToList();
            }

            var groupDto = RoleMapper.Map(group, hasAssociatedUsers, assessmentTypeIds, extProviderKeys, assignableRoles, dashboardIds);

            return groupDto;
        }
        
        /// <summary>
        /// Carries the resolved names and provider ids that one CSV row needs beyond the role and
        /// its DTO.
        /// </summary>
        internal class MiscCsvParams
        {
            public IEnumerable<string> AssignableRoleNames { get; set; }
            public IEnumerable<string> UsableDashboardNames { get; set; }
            public IEnumerable<string> CreateAssessmentNames { get; set; }
            public IEnumerable<Guid> ExternalAuthenticationProviderIds { get; set; }
        }
    }
}
