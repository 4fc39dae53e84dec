/*
 * Returns the errors that block creating staff users or home users, updating users, or deleting
 * users. A delete is checked against the StaffUser domain entity, not a DTO.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;

namespace Silhouette.Api.Admin.User;

public interface IUserValidator
{
    IReadOnlyList<OperationError> CanCreate(UserDto user);
    IReadOnlyList<OperationError> CanCreateHomeUser(HomeUserDto user);
    IReadOnlyList<OperationError> CanUpdate(UserDto user);
    IReadOnlyList<OperationError> CanDelete(StaffUser user);
}
