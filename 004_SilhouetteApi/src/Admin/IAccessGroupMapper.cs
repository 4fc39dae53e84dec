/*
 * Maps an access group to its DTO, with navigation-property loading on by default.
 */
using AutoMapper;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

public interface IAccessGroupMapper
{
    AccessGroupDto Map(AccessGroup accessGroup, bool loadNavigationProperties = true);
}
