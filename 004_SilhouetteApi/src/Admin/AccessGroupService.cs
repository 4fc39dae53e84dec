/*
 * Serves the admin operations for access groups: reading one group or all of them, filtering them
 * by the calling staff user's own groups, exporting them as CSV, and creating, updating and
 * deleting them. Reads go through the access group repository and are turned into DTOs by the
 * mapper. Writes are first checked by the validator. The group change and the external provider
 * key sync then run inside one ReadCommitted database transaction, and the stored group is mapped
 * back for the reply. Lookup and validation failures come back as operation results carrying a
 * status, while a null dependency makes the constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using CsvHelper;
using CsvHelper.Configuration;

using static System.Linq.Enumerable;

using static Silhouette.Common.OperationHandling.OperationResult;

namespace Silhouette.Api.Admin
{
    using ExternalAuthenticationProvider = Silhouette.DataAccess.Domain.ExternalAuthenticationProvider;

    public class AccessGroupService : IAccessGroupService
    {
        private readonly IAccessGroupRepository accessGroupRepository;
        private readonly IAccessGroupMapper accessGroupMapper;
        private readonly IAccessGroupValidator accessGroupValidator;
        private readonly IExternalAuthenticationProviderRepository externalAuthenticationProviderRepository;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        /// <summary>
        /// Every dependency is required; a null one throws ArgumentNullException here, so the
        /// methods below use the fields without checking them.
        /// </summary>
        public AccessGroupService(IAccessGroupRepository accessGroupRepository,
                                  IAccessGroupMapper accessGroupMapper,
                                  IAccessGroupValidator accessGroupValidator,
                                  IExternalAuthenticationProviderRepository externalAuthenticationProviderRepository,
                                  IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.accessGroupRepository = accessGroupRepository ?? throw new ArgumentNullException(nameof(accessGroupRepository));
            this.accessGroupMapper = accessGroupMapper ?? throw new ArgumentNullException(nameof(accessGroupMapper));
            this.accessGroupValidator = accessGroupValidator ?? throw new ArgumentNullException(nameof(accessGroupValidator));
            this.externalAuthenticationProviderRepository = externalAuthenticationProviderRepository ?? throw new ArgumentNullException(nameof(externalAuthenticationProviderRepository));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }
        /// <summary>
        /// Returns NotFound when the repository has no group with this id. Otherwise the group is
        /// mapped with navigation properties loaded, unlike the list reads, which pass false.
        /// </summary>
        public IOperationResult<AccessGroupDto> Get(Guid id)
        {
            var group = accessGroupRepository.Get(id);
            if (group == null)
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.NotFound);
            }

            var accessGroupDto = accessGroupMapper.Map(group, loadNavigationProperties: true);
            return OperationResult<AccessGroupDto>.Ok(accessGroupDto);
        }
        public IOperationResult<IReadOnlyList<AccessGroupDto>> Get()
        {
            // A null result from the repository is treated as no groups, so the reply is an empty
            // list rather than an error.
            var accessGroups = accessGroupRepository.Get() ?? new List<AccessGroup>();

            var accessGroupDtos = accessGroups.Select(c => accessGroupMapper.Map(c, false))
                                              .ToList();

            var unitCountLookup = accessGroupRepository.GetAccessGroupsUnitCount();
            accessGroupDtos.ForEach(c =>
            {
                // Groups that reach all units keep whatever UnitCount the mapper set; only
                // restricted groups take a count from the lookup.
                if(c.CanAccessAllUnits == false)
                {
                    // The lookup is indexed by group id. When it yields nothing for that id,
                    // UnitCount becomes 0; otherwise the first value is used.
                    var idKey = unitCountLookup[c.Id.Value];
                    c.UnitCount = idKey.IsNullOrEmpty() ? 0 : idKey.First();
                }
            });

            return OperationResult<IReadOnlyList<AccessGroupDto>>.Ok(accessGroupDtos);
        }

        /// <summary>
        /// A user whose access groups reach all units sees every access group; any other user sees
        /// the groups limited to units their own access groups reach.
        /// </summary>
        public IOperationResult<IReadOnlyList<AccessGroupDto>> GetVisibleToCurrentUser()
        {
            // A principal without a staff user id gets Unauthorized before any group data is read.
            Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                return OperationResult<IReadOnlyList<AccessGroupDto>>.Error(OperationStatus.Unauthorized);
            }

            var userGroups = accessGroupRepository.GetByUser(staffUserId.Value);
            // If even one of the user's groups grants all units, the full list from Get() is
            // returned, unit counts included.
            if (userGroups.Any(group => group.CanAccessAllUnits))
            {
                return Get();
            }

            // Gathers every unit id the user's groups reach; the HashSet keeps each containment
            // check below cheap.
            var userUnitIds = new HashSet<Guid>(userGroups.SelectMany(group => group.GetAccessGroupUnits()).Select(unit => unit.Row.unitFk));
            // A group is visible only if it is restricted and every one of its units is in the
            // user's set. A group with no units passes All and is shown. Example: if the user
            // reaches units A and B, group {A} is shown, group {A, C} is hidden, and an all-units
            // group is hidden. This path does not apply the unit count lookup that Get() uses.
            IReadOnlyList<AccessGroupDto> visible = (accessGroupRepository.Get() ?? new List<AccessGroup>())
                .Where(group => !group.CanAccessAllUnits && group.GetAccessGroupUnits().All(unit => userUnitIds.Contains(unit.Row.unitFk)))
                .Select(group => accessGroupMapper.Map(group, false))
                .ToList();

            return OperationResult<IReadOnlyList<AccessGroupDto>>.Ok(visible);
        }

        public async Task<IOperationResult> GetCsv(Stream stream)
        {
            var accessGroups = accessGroupRepository.Get();

            // Navigation properties are loaded because each row needs unit names and provider
            // keys. Select is deferred, so each group is mapped as its row is written.
            var accessGroupDtos = accessGroups.Select(c => accessGroupMapper.Map(c, loadNavigationProperties: true));

            await ConvertToCsv(stream, accessGroupDtos);

            return Ok();
        }

        /// <summary>
        /// The StreamWriter leaves the caller's stream open. The CsvWriter disposes the
        /// StreamWriter, which flushes the buffered text before the stream is rewound below.
        /// </summary>
        private async Task ConvertToCsv(Stream stream, IEnumerable<AccessGroupDto> clinicalAccessDtos)
        {
            using (var streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, leaveOpen: true))
            using (var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, leaveOpen: false ))
            {
                // The same provider sequence is passed to the header and to every record, so the
                // per-provider columns follow one order.
                var extProviders = externalAuthenticationProviderRepository.Get();

                WriteCsvHeader(csvWriter, extProviders);
                // Ends the header row; without it, the first group's values would continue on the
                // header line.
                await csvWriter.NextRecordAsync();
                
                foreach (var elem in clinicalAccessDtos)
                {
                    WriteCsvRecord(csvWriter, extProviders, elem);
                    await csvWriter.NextRecordAsync();
                }
            }

            // Needed to ensure the stream ptr is at 0 for the next Write operation.
            stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// The header holds the AccessGroupRecord columns followed by one name column per external
        /// provider.
        /// </summary>
        private static void WriteCsvHeader(CsvWriter csvWriter, IEnumerable<ExternalAuthenticationProvider> extProviders)
        {
            csvWriter.WriteHeader<AccessGroupRecord>();
            ExternalAuthProviderInfoCsvWriter.WriteExternalAuthProviderNames(csvWriter, extProviders);
        }
        /// <summary>
        /// Builds one row: name and description, the all-units flag with the unit names, and then
        /// one key column per provider id, in header order.
        /// </summary>
        private static void WriteCsvRecord(CsvWriter csvWriter, IEnumerable<ExternalAuthenticationProvider> extProviders, AccessGroupDto elem)
        {
            var accessGroupRecord = new AccessGroupRecord
            {
                CommonColumnsCsv = new CommonColumnsCsv(),
                UnitsAccessColumnsCsv = new UnitsAccessColumnsCsv(),
            };
            accessGroupRecord.CommonColumnsCsv.SetProperties(elem.Name, elem.Description);
            accessGroupRecord.UnitsAccessColumnsCsv.SetProperties(elem.CanAccessAllUnits, elem.Units.Select(u => u.Name));

            csvWriter.WriteRecord(accessGroupRecord);
            ExternalAuthProviderInfoCsvWriter.WriteExternalAuthProviderKeys(csvWriter, extProviders.Select(ep => ep.Id), elem.ExternalAuthenticationProviderKeys);
        }

        public IOperationResult<AccessGroupDto> Create(AccessGroupDto accessGroupDto)
        {
            // Validation runs before the transaction is opened, so rejected input never touches
            // the database.
            var validationErrors = accessGroupValidator.CanCreate(accessGroupDto);
            if (validationErrors.Any())
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.ValidationFailed, validationErrors.ToArray());
            }

            AccessGroup accessGroup;
            AccessGroupDto accessGroupResultDto;
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Create the Clinical Access Group
                var unitIds = accessGroupDto.Units?.Where(u => u.Id.HasValue).Select(u => u.Id.Value) ?? Array.Empty<Guid>();
                // The unitIds built just above skip units without an Id, and a null Units list
                // gives no units.
                accessGroup = accessGroupRepository.Create(accessGroupDto.Name, accessGroupDto.Description, accessGroupDto.CanAccessAllUnits, unitIds);
                // Provider keys reference the new group's Id, so they can only be synced after the
                // repository create returns it.
                this.CreateAndUpdateExternalProviderKeys(accessGroup.Id, accessGroupDto.ExternalAuthenticationProviderKeys);
                // Commit is reached only after both the group row and its provider keys have been
                // written.
                transaction.Commit();
            }

            // Use the Clinical Access Group to build Dto to Return
            accessGroupResultDto = accessGroupMapper.Map(accessGroup, true);
            return OperationResult<AccessGroupDto>.Ok(accessGroupResultDto);
        }

        /// <summary>
        /// Null input and a missing Id are rejected here before any lookup. The existence check
        /// then gives NotFound before the validator runs its own, overlapping checks.
        /// </summary>
        public IOperationResult<AccessGroupDto> Update(AccessGroupDto accessGroupDto)
        {
            if (accessGroupDto == null)
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.ValidationFailed, new OperationError(nameof(accessGroupDto), "Please provide a Clinical Access Group to update."));
            }

            // Ensure the Id is provided by the caller
            if (accessGroupDto.Id == null)
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.ValidationFailed, new OperationError(nameof(accessGroupDto.Id), "An Id must be provided to update a Clinical Access Group."));
            }

            // Get the Clinical Access Group by Id to ensure it exists.
            var accessGroup = accessGroupRepository.Get(accessGroupDto.Id.Value);
            if (accessGroup == null)
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.NotFound);
            }

            // Validate the ClinicalAccessGroup
            var validationErrors = accessGroupValidator.CanUpdate(accessGroupDto);
            if (validationErrors.Any())
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.ValidationFailed, validationErrors.ToArray());
            }

            AccessGroup updatedAccessGroup;
            AccessGroupDto accessGroupResultDto;
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Update the Clinical Access Group
                var unitIds = accessGroupDto.Units?.Where(u => u.Id.HasValue).Select(u => u.Id.Value) ?? Array.Empty<Guid>();
                // As in Create, units lacking an Id are dropped, and the repository receives the
                // full wanted unit set.
                updatedAccessGroup = accessGroupRepository.Update(accessGroupDto.Id.Value,
                                                                     accessGroupDto.Name,
                                                                     accessGroupDto.Description,
                                                                     accessGroupDto.CanAccessAllUnits,
                                                                     unitIds);
                
                // The provider keys are synced against the id returned by the update, inside the
                // same transaction as the group change.
                this.CreateAndUpdateExternalProviderKeys(updatedAccessGroup.Id, accessGroupDto.ExternalAuthenticationProviderKeys);
                transaction.Commit();
            }
            
            // Use the Clinical Access Group to build Dto to Return
            accessGroupResultDto = accessGroupMapper.Map(updatedAccessGroup, true);
            return OperationResult<AccessGroupDto>.Ok(accessGroupResultDto);
        }

        /// <summary>
        /// A missing group gives NotFound. CanDelete then refuses while any staff user still
        /// belongs to the group; otherwise the repository deletes it.
        /// </summary>
        public IOperationResult Delete(Guid id)
        {
            var accessGroup = accessGroupRepository.Get(id);
            
            // Does the Clinical Access Group exist.
            if (accessGroup == null)
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.NotFound);
            }
            
            // Validate whether we can delete the Clinical Access Group
            var validationErrors = accessGroupValidator.CanDelete(id);
            if (validationErrors.Any())
            {
                return OperationResult<AccessGroupDto>.Error(OperationStatus.ValidationFailed, validationErrors.ToArray());
            }

            accessGroupRepository.Delete(id);

            return Ok();
        }

        /// <summary>
        /// Makes the stored (provider, key) pairs for the group match the wanted list. Stored rows
        /// with no matching wanted pair are deleted, wanted pairs with no stored row are created,
        /// and matching pairs are left alone. Example: stored {(P1,"a"),(P2,"b")} and wanted
        /// {(P1,"a"),(P1,"c")} delete (P2,"b") and create (P1,"c"). A null wanted list deletes
        /// every stored row.
        /// </summary>
        private void CreateAndUpdateExternalProviderKeys(Guid accessGroupId, List<ExternalAuthenticationProviderKeyDto> wantedProviderKeys)
        {
            wantedProviderKeys = wantedProviderKeys ?? new List<ExternalAuthenticationProviderKeyDto>();
            
            var existingProviderKeys = externalAuthenticationProviderRepository.GetProviderAccessGroupMapping(accessGroupId);
            
            foreach(var authenticationProviderKeyRow in existingProviderKeys)
            {
                var providerKey = wantedProviderKeys.FirstOrDefault(p =>
                    p.ExternalAuthenticationProviderId == authenticationProviderKeyRow.ExternalAuthenticationProviderId &&
                    p.Key == authenticationProviderKeyRow.Key);
                if (providerKey == null) 
                {
                    externalAuthenticationProviderRepository.DeleteProviderAccessGroupMapping(authenticationProviderKeyRow.Id);
                }
            }

            foreach (var wanted in wantedProviderKeys)
            {
                // A pair counts as existing only when both the provider id and the key compare
                // equal with ==.
                var existing = existingProviderKeys.Any(p =>
                    p.ExternalAuthenticationProviderId == wanted.ExternalAuthenticationProviderId &&
                    p.Key == wanted.Key);
                if (existing == false)
                {
                    externalAuthenticationProviderRepository.CreateProviderAccessGroupMapping(wanted.ExternalAuthenticationProviderId, accessGroupId, wanted.Key);
                }
            }
        }
    }
}
