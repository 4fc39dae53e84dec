using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.TypeConversion;
using Silhouette.Api.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Security.Cryptography;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using AccessGroupDto = Silhouette.Api.Admin.Dtos.AccessGroupDto;

namespace Silhouette.Api.Admin;

/// <summary>
/// Failures are reported through IOperationResult. GetCsv writes into a stream the caller supplies,
/// and its result carries no data. GetVisibleToCurrentUser limits the list to groups at or below
/// the current user's level, unlike Get().
/// </summary>
public interface IAccessGroupService
{
    /// <summary>
    /// Returns an access group by identifier.
    /// </summary>
    /// <param name="id">Access group identifier.</param>
    /// <returns>Access group.</returns>
    IOperationResult<AccessGroupDto> Get(Guid id);

    /// <summary>
    /// Returns the list of access groups available.
    /// </summary>
    /// <returns>List of access groups.</returns>
    IOperationResult<IReadOnlyList<AccessGroupDto>> Get();

    /// <summary>
    /// Returns a CSV file with the list of access groups.
    /// </summary>
    /// <param name="stream">Stream to write the CSV content.</param>
    /// <returns>Access group CSV file.</returns>
    Task<IOperationResult> GetCsv(Stream stream);

    /// <summary>
    /// Creates a new access group.
    /// </summary>
    /// <param name="accessGroupDto">Access group information.</param>
    /// <returns>Created Access group.</returns>
    IOperationResult<AccessGroupDto> Create(AccessGroupDto accessGroupDto);

    /// <summary>
    /// Updates an access groups information.
    /// </summary>
    /// <param name="accessGroupDto">Access group information.</param>
    /// <returns>Updated access group.</returns>
    IOperationResult<AccessGroupDto> Update(AccessGroupDto accessGroupDto);

    /// <summary>
    /// Deletes an access group.
    /// </summary>
    /// <param name="id">Access group identification.</param>
    /// <returns>Operation result.</returns>
    IOperationResult Delete(Guid id);

    /// <summary>
    /// Returns all staff whose user account level is equal or below the current user level.
    /// </summary>
    /// <returns>All staff relevant to compare to the current user.</returns>
    IOperationResult<IReadOnlyList<AccessGroupDto>> GetVisibleToCurrentUser();
}
