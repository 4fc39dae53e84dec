/*
 * Validates camera network creation, update and deletion into read-only error lists. Create and
 * update take the DTO, while delete takes only the id.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public interface ICameraNetworkValidator
{
    IReadOnlyList<OperationError> CanUpdate(CameraNetworkDto network);

    IReadOnlyList<OperationError> CanDelete(Guid id);

    IReadOnlyList<OperationError> CanCreate(CameraNetworkDto network);
}
