/*
 * Checks role DTOs before create, update and delete, returning OperationError lists in which an
 * empty list means the operation may proceed. Create and update first run the base
 * TryValidateObject, then name, description and type checks that stop at the first failure, then
 * repository lookups for name clashes. After that come four rule checks that append to the list
 * instead of stopping, so several problems can be reported together. Which rules apply depends on
 * role type: clinical roles get export licensing and right pairing checks, and home users may hold
 * almost no rights. Delete blocks roles that are missing, protected, held by the current user or
 * assigned to users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.Role
{
    public partial class RoleValidator : BaseValidator, IRoleValidator
    {
        /// <summary>
        /// This limit also caps Description, so both are limited to 128 characters.
        /// </summary>
        public const int MaxNameLength = 128;

        /// <summary>
        /// Character limit applied to each external provider key on its own.
        /// </summary>
        public const int MaxExternalAuthenticationProviderKey = 512;

        private readonly IRoleRepository roleRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly ILicenseService licenseService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public RoleValidator(IRoleRepository roleRepository, IStaffUserRepository staffUserRepository, ILicenseService licenseService, IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        /// <summary>
        /// Returns a new list with a single error when the DTO is null. A list with no entries
        /// means the role can be created.
        /// </summary>
        public IReadOnlyList<OperationError> CanCreate(RoleDto roleDto)
        {
            var validationErrors = new List<OperationError>();
            if (roleDto == null)
            {
                return new List<OperationError> { new OperationError(nameof(roleDto), "A Role is required.") };
            }

            // Attribute validation errors are returned alone, and none of the later checks run.
            var standardValidationErrors = TryValidateObject(roleDto);
            if (standardValidationErrors.Any())
            {
                return standardValidationErrors;
            }

            if (string.IsNullOrWhiteSpace(roleDto.Name))
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Name), "The Role name is required."));
                return validationErrors;
            }

            if (roleDto.Name.Length > MaxNameLength)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Name), "The Role name is too long."));
                return validationErrors;
            }

            // Description is optional, and a null or whitespace-only value skips the length check.
            // For example, a 129-character description fails, while an empty one passes.
            if (!string.IsNullOrWhiteSpace(roleDto.Description) && roleDto.Description.Length > MaxNameLength)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Description), "The Role description is too long."));
                return validationErrors;
            }

            // Any existing role with the same name, as looked up by the repository, blocks
            // creation.
            var role = roleRepository.Get(roleDto.Name);
            if (role != null)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Name), "The Role name has already been used."));
                return validationErrors;
            }

            // Enum.IsDefined rejects integer values that are not named UserType members, since the
            // rule checks below branch on specific type values.
            if (!Enum.IsDefined(typeof(UserType), roleDto.Type))
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Type), "Invalid Role Type provided."));
                return validationErrors;
            }

            // Can the user grant the permissions specified?
            CheckCanExportRights(roleDto, validationErrors);
            // These checks only append errors, so the returned list can hold several errors, in
            // the order of these calls.
            CheckCanManageClinicalUsersRights(roleDto, validationErrors);
            CheckExternalAuthenticationProviderKeys(roleDto, validationErrors);
            CheckHomeUserRights(roleDto, validationErrors);

            return validationErrors;
        }

        /// <summary>
        /// Applies to clinical roles only. A right that GetRight cannot find counts as not granted
        /// through the "?? false" fallback.
        /// </summary>
        private static void CheckCanManageClinicalUsersRights(RoleDto roleDto, List<OperationError> errors)
        {
            if (roleDto.Type != UserType.Clinical)
            {
                return;
            }

            var canViewDashboardsGranted = roleDto.SilhouetteRights.GetRight(ProductRights.CanViewDashboards)?.IsGranted ?? false;
            var canViewAllFutureDashboardsGranted = roleDto.SilhouetteRights.GetRight(ProductRights.CanViewAllAndFutureDashboards)?.IsGranted ?? false;

            // Without CanViewDashboards, a role may have neither dashboard ids nor
            // CanViewAllAndFutureDashboards, and each violation adds its own error.
            if (!canViewDashboardsGranted)
            {
                if (roleDto.DashboardIds?.Count > 0)
                {
                    errors.Add(new OperationError(nameof(roleDto.UsersRights), "Cannot have dashboard ids without the CanViewDashboards permission"));
                }

                if (canViewAllFutureDashboardsGranted)
                {
                    errors.Add(new OperationError(nameof(roleDto.UsersRights), "Cannot have CanViewAllAndFutureDashboards permission without the CanViewDashboards permission"));
                }
            }


            var canViewAllPermissionGranted = roleDto.UsersRights.GetRight(UserRights.CanViewClinicalUsers)?.IsGranted ?? false;
            var canManagePermissionGranted = roleDto.UsersRights.GetRight(UserRights.CanManageClinicalUsers)?.IsGranted ?? false;
            var canAssignRolesPermissionGranted = roleDto.UsersRights.GetRight(UserRights.CanAssignAllRoles)?.IsGranted ?? false;

            // With CanManageClinicalUsers, a role may have either CanAssignAllRoles or an explicit
            // assignable role list, not both. Without it, CanAssignAllRoles, CanViewClinicalUsers
            // and assignable ids are each rejected. For example, a role with only
            // CanViewClinicalUsers and one assignable id gets two errors.
            if (canManagePermissionGranted)
            {
                if (canAssignRolesPermissionGranted)
                {
                    // role assignment provided with full role assignment permission
                    if (roleDto.AssignableRoleIds?.Any() == true)
                    {
                        errors.Add(new OperationError(nameof(roleDto.AssignableRoleIds), "Cannot provide assigned roles and the CanAssignAllRolesToClinicalUsers permission to the user."));
                    }
                }
            }
            else
            {
                if (canAssignRolesPermissionGranted)
                {
                    errors.Add(new OperationError(nameof(roleDto.UsersRights), "Cannot have CanAssignAllRolesToClinicalUsers permission without the CanManageClinicalUsers permission"));
                }

                if (canViewAllPermissionGranted)
                {
                    errors.Add(new OperationError(nameof(roleDto.UsersRights), "Cannot have CanViewAllClinicalUsers permission without the CanManageClinicalUsers permission"));
                }

                if (roleDto.AssignableRoleIds?.Any() == true)
                {
                    errors.Add(new OperationError(nameof(roleDto.AssignableRoleIds), "Cannot provide assigned roles for user that doesn't have the CanManageClinicalUsers permission."));
                }
            }
        }

        /// <summary>
        /// Applies to home user roles only. Every granted right in the six listed groups is an
        /// error, and the wound and assessment groups each exempt one right.
        /// </summary>
        private static void CheckHomeUserRights(RoleDto roleDto, List<OperationError> errors)
        {
            if (roleDto.Type != UserType.HomeUser)
            {
                return;
            }

            CheckNoRightsGranted(roleDto.UsersRights, errors, nameof(roleDto.UsersRights));
            CheckNoRightsGranted(roleDto.UnitRights, errors, nameof(roleDto.UnitRights));
            CheckNoRightsGranted(roleDto.OrderRights, errors, nameof(roleDto.OrderRights));
            CheckNoRightsGranted(roleDto.AdministrationRights, errors, nameof(roleDto.AdministrationRights));
            CheckNoRightsGranted(roleDto.SilhouetteRights, errors, nameof(roleDto.SilhouetteRights));
            CheckNoRightsGranted(roleDto.PatientRights, errors, nameof(roleDto.PatientRights));
            // The exempt right is matched case-insensitively against the enum member's name. So a
            // granted View wound right passes, while any other granted wound right adds an error.
            CheckNoRightsGranted(roleDto.WoundsRights?.Where(r => !string.Equals(r.Name, WoundRights.View.ToString(), StringComparison.OrdinalIgnoreCase)), errors, nameof(roleDto.WoundsRights));
            CheckNoRightsGranted(roleDto.AssessmentRights?.Where(r => !string.Equals(r.Name, AssessmentRights.ViewHomeHealthUnassigned.ToString(), StringComparison.OrdinalIgnoreCase)), errors, nameof(roleDto.AssessmentRights));


            if (roleDto.AssignableRoleIds?.Any() == true)
            {
                errors.Add(new OperationError(nameof(roleDto.AssignableRoleIds), "Cannot add assignable roles to a home user."));
            }
        }

        /// <summary>
        /// Differs from CanCreate in several ways. The Id must be present, non-empty and resolve to
        /// an existing role. The name clash check does not return early. A self-edit guard protects
        /// CanManageRoles.
        /// </summary>
        public IReadOnlyList<OperationError> CanUpdate(RoleDto roleDto)
        {
            var validationErrors = new List<OperationError>();
            if (roleDto == null)
            {
                validationErrors.Add(new OperationError(nameof(roleDto), "A Role is required."));
                return validationErrors;
            }

            var standardValidationErrors = TryValidateObject(roleDto);
            if (standardValidationErrors.Any())
            {
                return standardValidationErrors;
            }

            if (!roleDto.Id.HasValue || roleDto.Id.Value == Guid.Empty)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Id), "A Role Id is required."));
                return validationErrors;
            }

            var roleToUpdate = roleRepository.Get(roleDto.Id.Value);
            if (roleToUpdate is null)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Id), "The Role Id is invalid."));
                return validationErrors;
            }

            if (string.IsNullOrWhiteSpace(roleDto.Name))
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Name), "The Role name is required."));
                return validationErrors;
            }

            if (roleDto.Name.Length > MaxNameLength)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Name), "The Role name is too long."));
                return validationErrors;
            }

            if (!string.IsNullOrWhiteSpace(roleDto.Description) && roleDto.Description.Length > MaxNameLength)
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Description), "The Role description is too long."));
                return validationErrors;
            }

            // The comparison is ordinal and case-sensitive, so a case-only rename still triggers
            // the lookup. The Id comparison then keeps the role from clashing with itself.
            if (!string.Equals(roleDto.Name, roleToUpdate.Row.name))
            {
                var role = roleRepository.Get(roleDto.Name);
                if (role != null && role.Id != roleToUpdate.Id)
                {
                    validationErrors.Add(new OperationError(nameof(roleDto.Name), "The Role name has already been used."));
                }
            }

            // If the role has CanManageRoles now and the DTO does not grant it, including when
            // UsersRights or the right is absent, the removal is refused for a role IsUserInRole
            // reports for the current user.
            if (roleToUpdate.HasUserRights(UserRights.CanManageRoles) && !(roleDto.UsersRights?.GetRight(UserRights.CanManageRoles)?.IsGranted ?? false))
            {
                if (IsUserInRole(roleToUpdate.Id))
                {
                    // user's role is being edited, they cannot remove their own permission to edit roles
                    validationErrors.Add(new OperationError("UserRights", "The CanManageRoles permission cannot be removed from this role."));
                }
            }

            // Errors already added by the name clash or self-edit checks stay in the list returned
            // here, so an invalid type can be reported together with them.
            if (!Enum.IsDefined(typeof(UserType), roleDto.Type))
            {
                validationErrors.Add(new OperationError(nameof(roleDto.Type), "Invalid Role Type provided."));
                return validationErrors;
            }

            // Can the user grant the permissions specified?
            CheckCanExportRights(roleDto, validationErrors);
            CheckCanManageClinicalUsersRights(roleDto, validationErrors);
            CheckExternalAuthenticationProviderKeys(roleDto, validationErrors);
            CheckHomeUserRights(roleDto, validationErrors);

            return validationErrors;
        }

        /// <summary>
        /// Runs its checks in order and stops at most of them. The support role check does not
        /// stop, so its error can be followed by the current-user error or the active-users error.
        /// </summary>
        public IReadOnlyList<OperationError> CanDelete(Guid id)
        {
            var validationErrors = new List<OperationError>();

            var role = roleRepository.Get(id);
            if (role == null)
            {
                validationErrors.Add(new OperationError(nameof(id), "The Role Id is invalid."));
                return validationErrors;
            }

            // The standalone admin role can never be deleted, whatever rights it holds.
            if (id == DataAccessConstants.StandaloneAdminRoleId)
            {
                validationErrors.Add(new OperationError(nameof(id), "Unable to delete the default Standalone Role."));
                return validationErrors;
            }

            if (role.HasProductRights(ProductRights.CanAccessGaltetecSupport))
            {
                validationErrors.Add(new OperationError(nameof(id), "Unable to delete an GALTETEC support role"));
            }

            if (IsUserInRole(id))
            {
                validationErrors.Add(new OperationError(nameof(id), "Unable to delete the Role of the current logged in user."));
                return validationErrors;
            }

            // Any staff user counted for the role, even one, blocks deletion.
            if (staffUserRepository.CountByRole(id) > 0)
            {
                validationErrors.Add(new OperationError(nameof(id), "Unable to delete the Role because there are active users associated with it."));
                return validationErrors;
            }

            return validationErrors;
        }

        /// <summary>
        /// A null collection is skipped. A null key is also skipped, because the lifted comparison
        /// of a null length yields false. Each key over 512 characters adds one error, so a
        /// 513-character key fails.
        /// </summary>
        private static void CheckExternalAuthenticationProviderKeys(RoleDto roleDto, List<OperationError> errors)
        {
            if (roleDto.ExternalAuthenticationProviderKeys is null)
            {
                return;
            }


            foreach (var provider in roleDto.ExternalAuthenticationProviderKeys)
            {
                if (provider.Key?.Length > MaxExternalAuthenticationProviderKey)
                {
                    errors.Add(new OperationError("ExternalAuthenticationProviderId", $"Authentication Provider Claim cannot be longer than {MaxExternalAuthenticationProviderKey} characters."));
                }
            }
        }

        /// <summary>
        /// Applies to clinical roles only. Granting CanExportSelectedRecords requires the
        /// ClinicalDataExport licensed feature, and missing assessment rights count as not granted.
        /// This is the only rule check that needs instance state, because it uses licenseService.
        /// </summary>
        private void CheckCanExportRights(RoleDto roleDto, List<OperationError> errors)
        {
            if (roleDto.Type != UserType.Clinical)
            {
                return;
            }

            var canExportSelectedRecords =
                roleDto.AssessmentRights?.GetRight(AssessmentRights.CanExportSelectedRecords)?.IsGranted == true;

            var canLicenseClinicalDataExport =
                licenseService.HasLicensedFeature(LicensedFeature.ClinicalDataExport);

            if (canExportSelectedRecords && !canLicenseClinicalDataExport)
            {
                errors.Add(new OperationError(nameof(roleDto.AssessmentRights),
                    "Feature Clinical Data Export is not licensed therefore permission to export data cannot be granted."));
            }
        }

        /// <summary>
        /// A null sequence is ignored. Every granted right adds one error that names it, so a group
        /// with three granted rights yields three errors.
        /// </summary>
        private static void CheckNoRightsGranted(IEnumerable<RightDto> rights, List<OperationError> errors, string fieldName)
        {
            if (rights is null)
            {
                return;
            }

            foreach (var right in rights)
            {
                if (right.IsGranted)
                {
                    errors.Add(new OperationError(fieldName, $"Home user cannot have the '{right.Name}' right"));
                }
            }
        }
    }
}
