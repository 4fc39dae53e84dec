using System;
using System.Collections.Generic;
using AutoMapper;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

/// <summary>
/// Get is overloaded: by page and page size it returns a list, and by id it returns a single
/// network. Failures are reported in the operation result rather than thrown.
/// </summary>
public interface ICameraNetworkService
{
    /// <summary>
    /// Get camera networks by page.
    /// </summary>
    /// <param name="page">Page.</param>
    /// <param name="pageSize">Page size.</param>
    /// <returns>Camera network.</returns>
    IOperationResult<IList<CameraNetworkDto>> Get(int page, int pageSize);

    /// <summary>
    /// Get a camera network by id.
    /// </summary>
    /// <param name="id">Camera network id.</param>
    /// <returns>Camera network.</returns>
    IOperationResult<CameraNetworkDto> Get(Guid id);

    /// <summary>
    /// Create a camera network.
    /// </summary>
    /// <param name="cameraNetworkDto">Camera network.</param>
    /// <returns>Camera network created.</returns>
    IOperationResult<CameraNetworkDto> Create(CameraNetworkDto cameraNetworkDto);

    /// <summary>
    /// Update a camera network.
    /// </summary>
    /// <param name="cameraNetworkDto">Camera network.</param>
    /// <returns>Camera network updated.</returns>
    IOperationResult<CameraNetworkDto> Update(CameraNetworkDto cameraNetworkDto);

    /// <summary>
    /// Delete a camera network.
    /// </summary>
    /// <param name="id">Camera network id.</param>
    /// <returns>Operation result.</returns>
    IOperationResult Delete(Guid id);
}
