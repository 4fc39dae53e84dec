/*
 * Checks whether an access group may be created, updated or deleted, each returning a read-only
 * error list. Create and update take the DTO, while delete takes only the id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using AccessGroupDto = Silhouette.Api.Admin.Dtos.AccessGroupDto;

namespace Silhouette.Api.Admin;

public interface IAccessGroupValidator
{
    IReadOnlyList<OperationError> CanCreate(AccessGroupDto accessGroupDto);
    IReadOnlyList<OperationError> CanUpdate(AccessGroupDto accessGroupDto);
    IReadOnlyList<OperationError> CanDelete(Guid id);
}
