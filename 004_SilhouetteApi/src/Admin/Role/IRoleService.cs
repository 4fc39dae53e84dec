/*
 * Reads, pages, creates, updates and deletes roles, exports roles as CSV for one user type, and
 * lists rights and assignable roles.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Silhouette.Api.Admin.Role;

public interface IRoleService
{
    IOperationResult<RoleDto> Get(Guid id);

    IOperationResult<IList<RoleDto>> Get(int page, int pageSize);

    /// <summary>
    /// Writes the CSV into a stream the caller supplies and returns only success or errors, with no
    /// data.
    /// </summary>
    Task<IOperationResult> GetCsv(Stream stream, UserType userType);

    IOperationResult<RightsDto> GetRights();

    IOperationResult Delete(Guid id);

    IOperationResult<RoleDto> Update(RoleDto roleDto);

    IOperationResult<RoleDto> Create(RoleDto roleDto);

    IOperationResult<IList<RoleDto>> GetAssignableRoles();
}
