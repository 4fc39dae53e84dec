/*
 * Checks access group DTOs before the service writes them, returning a list of errors that is
 * empty when the operation may go ahead. Create and update stop at the first failing step, in this
 * order: null input, the Id rule, the data annotation checks from the base TryValidateObject, and
 * then name uniqueness looked up through the repository. Delete is checked only by counting the
 * staff users assigned to the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValidationContext = System.ComponentModel.DataAnnotations.ValidationContext;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    public class AccessGroupValidator : BaseValidator, IAccessGroupValidator
    {
        private readonly IAccessGroupRepository accessGroupRepository;
        private readonly IStaffUserRepository staffUserRepository;
        public AccessGroupValidator(IAccessGroupRepository accessGroupRepository, IStaffUserRepository staffUserRepository) : base()
        {
            this.accessGroupRepository = accessGroupRepository ?? throw new ArgumentNullException(nameof(accessGroupRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
        }

        public IReadOnlyList<OperationError> CanCreate(AccessGroupDto accessGroupDto)
        {
            if (accessGroupDto == null)
            {
                return new List<OperationError> { new OperationError(nameof(accessGroupDto), "A Clinical Access Group is required.") };
            }

            // A new group must not carry an Id; callers are directed to the update path instead.
            if (accessGroupDto.Id.HasValue)
            {
                return new List<OperationError>{ new OperationError(nameof(accessGroupDto), $"Please do not provide an Id when saving a new Clinical Access Group. Use Put to update.")};
            }

            // Annotation errors are returned as they are, before any database lookup is made.
            var vericationErrors = TryValidateObject(accessGroupDto);
            if (vericationErrors.Any())
            {
                return vericationErrors;
            }

            // Any existing group found by this exact name blocks creation.
            var existingAccessGroup = accessGroupRepository.GetByName(accessGroupDto.Name);
            if (existingAccessGroup != null)
            {
                return new List<OperationError> { new OperationError(nameof(accessGroupDto), $"The Clinical Access Group name has already been used.") };
            }

            return new List<OperationError>();
        }

        /// <summary>
        /// Unlike create, the name check is skipped when the name is unchanged. A group found under
        /// the new name is a clash only if its Id differs. Example: renaming a group from "Ward A"
        /// to "Ward B" fails when another group is already named "Ward B".
        /// </summary>
        public IReadOnlyList<OperationError> CanUpdate(AccessGroupDto accessGroupDto)
        {
            if (accessGroupDto == null)
            {
                return new List<OperationError> { new OperationError(nameof(accessGroupDto), "A Clinical Access Group is required.") };
            }

            if (accessGroupDto.Id == null)
            {
                return new List<OperationError>{ new OperationError(nameof(accessGroupDto), $"An Id must be provided to update a Clinical Access Group.")};
            }

            var vericationErrors = TryValidateObject(accessGroupDto);
            if (vericationErrors.Any())
            {
                return vericationErrors;
            }

            // An Id that matches no stored group gives an error instead of NotFound.
            var existingAccessGroup = accessGroupRepository.Get(accessGroupDto.Id.Value);
            if (existingAccessGroup == null)
            {
                return new List<OperationError> { new OperationError(nameof(accessGroupDto), "The Clinical Access Group Id is invalid.") };
            }

            if (existingAccessGroup.Name != accessGroupDto.Name)
            {
                var accessGroupWithNewName = accessGroupRepository.GetByName(accessGroupDto.Name);
                if (accessGroupWithNewName != null && accessGroupDto.Id != accessGroupWithNewName.Id)
                {
                    return new List<OperationError> { new OperationError(nameof(accessGroupDto), "The Clinical Access Group name has already been used.") };
                }
            }

            return new List<OperationError>();
        }

        /// <summary>
        /// Deletion is blocked when the count of staff users in the group is above zero. Whether
        /// the group exists is not checked here.
        /// </summary>
        public IReadOnlyList<OperationError> CanDelete(Guid id)
        {
            var inUse = staffUserRepository.CountByAccessGroup(id);
            if (inUse > 0)
            {
                return new List<OperationError>
                {
                    new OperationError(nameof(id), "Unable to delete the Clinical Access Group because there are active users associated with it.")
                };
            }
            return new List<OperationError>();
        }
    }
}
