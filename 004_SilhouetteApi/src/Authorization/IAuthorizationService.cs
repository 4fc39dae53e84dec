/*
 * Checks the current rights against a rights enum value, and checks access to one resource.
 */
using System;

namespace Silhouette.Api.Authorization;

public interface IAuthorizationService
{
    bool HasRights<T>(T requiredRights) where T : Enum;
    bool HasAccessToResource(ResourceType type, Guid resourceId);
}
