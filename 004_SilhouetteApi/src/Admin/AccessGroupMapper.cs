/*
 * Turns an access-group entity into the DTO sent to clients and can also fill in related data from
 * repositories. With loading on, it fetches the group's units (only when the group is limited to
 * specific units) and its external authentication provider mappings, each converted through
 * AutoMapper. It also checks whether any staff user belongs to the group. With loading off, the
 * DTO carries only the entity's own fields, with empty lists and HasActiveUsers false.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    public class AccessGroupMapper : IAccessGroupMapper
    {
        private readonly IUnitRepository unitRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IExternalAuthenticationProviderRepository externalAuthenticationProviderRepository;
        private readonly IMapper mapper;

        public AccessGroupMapper(IUnitRepository unitRepository, IStaffUserRepository staffUserRepository, IExternalAuthenticationProviderRepository externalAuthenticationProviderRepository, IMapper mapper)
        {
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.externalAuthenticationProviderRepository = externalAuthenticationProviderRepository ?? throw new ArgumentNullException(nameof(externalAuthenticationProviderRepository));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// Throws on a null entity; passing false skips all three repository calls, leaving Units
        /// and ExternalAuthenticationProviderKeys empty and HasActiveUsers false.
        /// </summary>
        public AccessGroupDto Map(AccessGroup accessGroup, bool loadNavigationProperties = true)
        {
            if (accessGroup == null)
                throw new ArgumentNullException(nameof(accessGroup));

            var units = new List<UnitDto>();
            var providerKeys = new List<ExternalAuthenticationProviderKeyDto>();
            var hasUsers = false;

            if (loadNavigationProperties)
            {
                // A group that can access all units has no per-unit list, so Units stays empty and
                // CanAccessAllUnits carries the meaning.
                if (!accessGroup.CanAccessAllUnits)
                {
                    // A null repository result counts as no units rather than failing the loop.
                    var unitsForAccessGroup = unitRepository.GetUnitsForAccessGroup(accessGroup.Id) ?? new List<Unit>();
                    foreach (var unit in unitsForAccessGroup)
                    {
                        var dto = mapper.Map<UnitDto>(unit);
                        units.Add(dto);
                    }
                }

                var providerMappings = externalAuthenticationProviderRepository.GetProviderAccessGroupMapping(accessGroup.Id);
                foreach (var providerMapping in providerMappings)
                {
                    var dto = mapper.Map<ExternalAuthenticationProviderKeyDto>(providerMapping);
                    providerKeys.Add(dto);
                }

                // Only presence matters: a count of 3 or 1 gives true, and 0 gives false.
                hasUsers = staffUserRepository.CountByAccessGroup(accessGroup.Id) > 0;
            }

            var accessGroupDto = new AccessGroupDto
            {
                Id = accessGroup.Id,
                Name = accessGroup.Name,
                Description = accessGroup.Description,
                HasActiveUsers = hasUsers,
                Units = units,
                CanAccessAllUnits = accessGroup.CanAccessAllUnits,
                ExternalAuthenticationProviderKeys = providerKeys
            };

            return accessGroupDto;
        }
    }
}
