/*
 * Queries, exports, creates, updates and deletes users. It also changes single user fields such as
 * medical credentials, status and last network, and reports the email recipient group count and an
 * ETag.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Silhouette.Api.Admin.User;

public interface IUserService
{
    /// <summary>
    /// Every filter defaults to null and home users are included by default, so a bare call lists
    /// all users from page 0 with Constants.DefaultPageSize items.
    /// </summary>
    IOperationResult<PaginatedDatasetResponse<UserDto>> Get(
        string query = null,
        Guid? roleId = null,
        Guid? accessGroupId = null,
        QueryParameter<Guid> emailRecipientGroupId = null,
        bool includeHomeUsers = true,
        int page = 0,
        int pageSize = Constants.DefaultPageSize);

    IOperationResult<UserDto> Get(Guid id);

    IOperationResult<List<Api.Note.UserListStaffUserDto>> GetStaffUserNames();

    /// <summary>
    /// Writes CSV for the given user type into the caller's stream.
    /// </summary>
    Task<IOperationResult> GetCsv(Stream stream, UserType userType);

    Task<IOperationResult<UserDto>> CreateAsync(UserDto unitDto);

    IOperationResult<UserDto> Update(UserDto unitDto);

    IOperationResult<UserDto> UpdateMedicalCredentials(Guid staffUserId, string medicalCredentials);

    IOperationResult Delete(Guid id);

    IOperationResult SetLastNetworkForUser(Guid staffUserId, Guid networkConfigurationId);

    IOperationResult<int> GetEmailRecipientGroupCount(Guid staffUserId);

    IOperationResult UpdateUserStatus(Guid staffUserId, StaffUserStatus status);

    /// <summary>
    /// Returns the concrete OperationResult type rather than the interface that the other members
    /// use.
    /// </summary>
    OperationResult<string> GetETag();
}
