/*
 * Converts between a role's stored permission flags and the per-category lists of RightDto entries
 * that the admin API exchanges, in both directions. Map builds a RoleDto from a domain role and
 * caller-supplied lookups, then MapAllRights fills each category list. Each Map*Rights method
 * reads one flags value from IUserPermissions and emits entries carrying the flag's name, its
 * integer value and a HasFlag result. The Get*Rights methods go the other way: they look up each
 * known flag in the matching RoleDto list with GetRight and OR together the granted ones, giving
 * None for a null DTO or list. Some categories enumerate the enum's non-None values and others
 * list their flags by hand, so a new enum member reaches a hand-written pair only if both methods
 * are edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;

namespace Silhouette.Api.Admin.Role
{
    /// <summary>
    /// Static and holding no state, so every method depends only on its arguments. KeepGrantedOnly
    /// makes the class a host for a List&lt;RightDto&gt; extension method as well.
    /// </summary>
    public static class RoleMapper
    {
        /// <summary>
        /// Identity fields come from role.Row, the usage flag and the id lists come from the
        /// caller, and the nine rights lists are filled afterwards by MapAllRights with the role
        /// itself as the permissions source. This method does not look up the usage flag or the id
        /// lists, so the caller must gather them first.
        /// </summary>
        public static RoleDto Map(DataAccess.Domain.Role role, bool hasActiveUsersInGroup, List<Guid> assessmentTypeIds, List<ExternalAuthenticationProviderKeyDto> externalAuthenticationProviderKeyDtos, List<Guid> assignableRoleIds, List<Guid> dashboardIds)
        {
            // A null role is rejected up front because the initializer dereferences role.Row and
            // the rights mapping reads from role.
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }

            // Null id lists are replaced by empty ones so the DTO always carries a list.
            // ExternalAuthenticationProviderKeys gets no such default and is stored as passed,
            // null included.
            var roleDto = new RoleDto
            {
                Id = role.Row.id,
                Name = role.Row.name,
                Description = role.Row.description,
                HasActiveUsers = hasActiveUsersInGroup,
                AssessmentTypeIds = assessmentTypeIds ?? new List<Guid>(),
                AssignableRoleIds = assignableRoleIds ?? new List<Guid>(),
                DashboardIds = dashboardIds ?? new List<Guid>(),
                Type = role.Type,
                ExternalAuthenticationProviderKeys = externalAuthenticationProviderKeyDtos
            };

            // Fills the nine category lists on the finished DTO. For example, a role whose
            // PatientRights is Read | Merge yields the PatientRights entries Read=true,
            // Delete=false, Update=false, Merge=true.
            MapAllRights(role, roleDto);

            return roleDto;
        }

        /// <summary>
        /// Reverse of MapUnitRights, and only EditUnits is read back. A null roleDto, a null
        /// UnitRights list, or a GetRight result that is null or not granted all give None.
        /// </summary>
        public static DataAccess.Domain.UnitRights GetUnitRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.UnitRights.None;

            var right = roleDto?.UnitRights?.GetRight(DataAccess.Domain.UnitRights.EditUnits);
            // The property pattern fails on null, so a missing entry counts the same as IsGranted
            // false.
            if (right is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UnitRights.EditUnits;
            }

            return rights;
        }

        /// <summary>
        /// Starts from None and ORs in each of the seven assessment flags whose entry in
        /// roleDto.AssessmentRights is granted, the same seven entries that MapAssessmentRights
        /// writes. For example, granted ReadResults and Archive with the rest false returns
        /// ReadResults | Archive. Because of the null-conditional chain, a missing DTO or list
        /// contributes nothing.
        /// </summary>
        public static DataAccess.Domain.AssessmentRights GetAssessmentRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.AssessmentRights.None;

            var readResultsRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.ReadResults);
            if (readResultsRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.ReadResults;
            }

            var exportResultsRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.ExportResults);
            if (exportResultsRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.ExportResults;
            }

            var stopRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.Stop);
            if (stopRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.Stop;
            }

            var reAssessmentRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.ReAssessment);
            if (reAssessmentRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.ReAssessment;
            }

            var archiveRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.Archive);
            if (archiveRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.Archive;
            }

            var retireRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.Retire);
            if (retireRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.Retire;
            }

            var isAdministratorRight = roleDto?.AssessmentRights?.GetRight(DataAccess.Domain.AssessmentRights.IsAdministrator);
            if (isAdministratorRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.AssessmentRights.IsAdministrator;
            }

            return rights;
        }

        /// <summary>
        /// Reads the DTO list named WoundsRights into the WoundRights enum. All four lookups run
        /// before any test, which gives the same result as checking them one at a time, since
        /// nothing changes in between.
        /// </summary>
        public static DataAccess.Domain.WoundRights GetWoundRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.WoundRights.None;

            var readRight = roleDto?.WoundsRights?.GetRight(DataAccess.Domain.WoundRights.Read);
            var deleteRight = roleDto?.WoundsRights?.GetRight(DataAccess.Domain.WoundRights.Delete);
            var archiveRight = roleDto?.WoundsRights?.GetRight(DataAccess.Domain.WoundRights.Archive);
            var addNoteRight = roleDto?.WoundsRights?.GetRight(DataAccess.Domain.WoundRights.AddNote);
            if (readRight is { IsGranted: true }) rights |= DataAccess.Domain.WoundRights.Read;
            if (deleteRight is { IsGranted: true }) rights |= DataAccess.Domain.WoundRights.Delete;
            if (archiveRight is { IsGranted: true }) rights |= DataAccess.Domain.WoundRights.Archive;
            // ?.IsGranted == true behaves like the property patterns above: a null entry and a
            // false entry both leave AddNote unset.
            if (addNoteRight?.IsGranted == true) rights |= DataAccess.Domain.WoundRights.AddNote;

            return rights;
        }

        /// <summary>
        /// The flags to read come from EnumExtensions.GetEnumValues rather than a hand-written
        /// list, so an OrderRights member added to the enum is read back without editing this
        /// method. This matches MapOrderRights, which writes its entries the same way.
        /// </summary>
        public static DataAccess.Domain.OrderRights GetOrderRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.OrderRights.None;
            // None is skipped to mirror MapOrderRights, which writes no entry for it.
            var rightValues = EnumExtensions.GetEnumValues<DataAccess.Domain.OrderRights>()
                .Where(v => v != DataAccess.Domain.OrderRights.None)
                .ToArray();

            // Each granted value is ORed in. If the enum holds a member that combines several
            // bits, granting it sets all of those bits.
            foreach (var rightValue in rightValues)
            {
                var rightDto = roleDto?.OrderRights?.GetRight(rightValue);
                if (rightDto?.IsGranted == true)
                {
                    rights |= rightValue;
                }
            }

            return rights;
        }

        /// <summary>
        /// Uses the same enumeration-driven loop as GetOrderRights, applied to
        /// roleDto.ImagingRights and the ImagingRights enum.
        /// </summary>
        public static DataAccess.Domain.ImagingRights GetImagingRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.ImagingRights.None;
            var rightValues = EnumExtensions.GetEnumValues<DataAccess.Domain.ImagingRights>()
                .Where(v => v != DataAccess.Domain.ImagingRights.None)
                .ToArray();

            foreach (var rightValue in rightValues)
            {
                var rightDto = roleDto?.ImagingRights?.GetRight(rightValue);
                if (rightDto?.IsGranted == true)
                {
                    rights |= rightValue;
                }
            }

            return rights;
        }

        /// <summary>
        /// Reads the DTO's AdministrationRights list into OrganizationRights. Only the six flags
        /// checked below are read back, while MapAdministrationRights writes an entry for every
        /// non-None OrganizationRights value. Any other member shown to a client is therefore not
        /// restored here.
        /// </summary>
        public static DataAccess.Domain.OrganizationRights GetOrganizationRights(RoleDto roleDto)
        {
            // The explicit early return handles a null roleDto, so the checks below use roleDto
            // directly and only the list needs ?..
            if (roleDto == null)
            {
                return DataAccess.Domain.OrganizationRights.None;
            }

            var rights = DataAccess.Domain.OrganizationRights.None;

            // Each check reads and sets the flag passed to GetRight, whatever its local variable
            // is called.
            var readSubOrganizationRight = roleDto.AdministrationRights?.GetRight(DataAccess.Domain.OrganizationRights.OrganizationRead);
            if (readSubOrganizationRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.OrganizationRights.OrganizationRead;
            }

            var editSubOrganizationRight = roleDto.AdministrationRights?.GetRight(DataAccess.Domain.OrganizationRights.OrganizationDelete);
            if (editSubOrganizationRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.OrganizationRights.OrganizationDelete;
            }

            var editOrganizationRight = roleDto.AdministrationRights?.GetRight(DataAccess.Domain.OrganizationRights.Mpo);
            if (editOrganizationRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.OrganizationRights.Mpo;
            }

            var deviceReadRight = roleDto.AdministrationRights?.GetRight(DataAccess.Domain.OrganizationRights.DeviceRead);
            if (deviceReadRight?.IsGranted == true)
            {
                rights |= DataAccess.Domain.OrganizationRights.DeviceRead;
            }

            var deviceLinkRight = roleDto.AdministrationRights?.GetRight(DataAccess.Domain.OrganizationRights.DeviceLink);
            if (deviceLinkRight?.IsGranted == true)
            {
                rights |= DataAccess.Domain.OrganizationRights.DeviceLink;
            }

            var portalRitsRight = roleDto.AdministrationRights?.GetRight(DataAccess.Domain.OrganizationRights.PortalRights);
            if (portalRitsRight?.IsGranted == true)
            {
                rights |= DataAccess.Domain.OrganizationRights.PortalRights;
            }

            return rights;
        }

        /// <summary>
        /// Reads six user flags from roleDto.UsersRights, the same six that MapUsersRights writes,
        /// and ORs each granted one into the result. A null DTO or list yields None.
        /// </summary>
        public static DataAccess.Domain.UserRights GetUserRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.UserRights.None;

            var readRight = roleDto?.UsersRights?.GetRight(DataAccess.Domain.UserRights.Read);
            if (readRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UserRights.Read;
            }

            var updateRight = roleDto?.UsersRights?.GetRight(DataAccess.Domain.UserRights.Update);
            if (updateRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UserRights.Update;
            }

            var deleteRight = roleDto?.UsersRights?.GetRight(DataAccess.Domain.UserRights.Delete);
            if (deleteRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UserRights.Delete;
            }

            var createRight = roleDto?.UsersRights?.GetRight(DataAccess.Domain.UserRights.Create);
            if (createRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UserRights.Create;
            }

            var portalRight = roleDto?.UsersRights?.GetRight(DataAccess.Domain.UserRights.PortalRights);
            if (portalRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UserRights.PortalRights;
            }

            var advancedTrainingAdministrationRight = roleDto?.UsersRights?.GetRight(DataAccess.Domain.UserRights.AdvancedTrainingAdministration);
            if (advancedTrainingAdministrationRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.UserRights.AdvancedTrainingAdministration;
            }

            return rights;
        }

        /// <summary>
        /// Reads the four patient flags Read, Delete, Update and Merge from roleDto.PatientRights.
        /// For example, entries Read=true and Update=true give Read | Update.
        /// </summary>
        public static DataAccess.Domain.PatientRights GetPatientRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.PatientRights.None;

            var readRight = roleDto?.PatientRights?.GetRight(DataAccess.Domain.PatientRights.Read);
            if (readRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.PatientRights.Read;
            }

            var deleteRight = roleDto?.PatientRights?.GetRight(DataAccess.Domain.PatientRights.Delete);
            if (deleteRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.PatientRights.Delete;
            }

            var updateRight = roleDto?.PatientRights?.GetRight(DataAccess.Domain.PatientRights.Update);
            if (updateRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.PatientRights.Update;
            }

            var mergeRight = roleDto?.PatientRights?.GetRight(DataAccess.Domain.PatientRights.Merge);
            if (mergeRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.PatientRights.Merge;
            }

            return rights;
        }

        /// <summary>
        /// ProductRights travel in the DTO's SilhouetteRights list. Only the three flags below are
        /// read back. CollaborationUser, which MapSilhouetteRights may add, is not read here, so
        /// that flag is not rebuilt from a RoleDto.
        /// </summary>
        public static DataAccess.Domain.ProductRights GetProductRights(RoleDto roleDto)
        {
            var rights = DataAccess.Domain.ProductRights.None;

            var checkListDefinitionUpdateRight = roleDto?.SilhouetteRights?.GetRight(DataAccess.Domain.ProductRights.CheckListDefinitionUpdate);
            if (checkListDefinitionUpdateRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.ProductRights.CheckListDefinitionUpdate;
            }

            var protocolRight = roleDto?.SilhouetteRights?.GetRight(DataAccess.Domain.ProductRights.ProtocolAdmin);
            if (protocolRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.ProductRights.ProtocolAdmin;
            }

            var checklistRight = roleDto?.SilhouetteRights?.GetRight(DataAccess.Domain.ProductRights.ChecklistAdmin);
            if (checklistRight is { IsGranted: true })
            {
                rights |= DataAccess.Domain.ProductRights.ChecklistAdmin;
            }

            return rights;
        }

        /// <summary>
        /// Produces a fixed list of four entries in the order Read, Delete, Update, Merge. A null
        /// permissions source gives the same four entries, all ungranted, so a client always sees
        /// the full set.
        /// </summary>
        public static List<RightDto> MapPatientRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.PatientRights.None;
            if (permissions != null)
            {
                rights = permissions.PatientRights;
            }

            // HasFlag is true only when every bit of the flag is set in rights. Here, rights of
            // Read | Merge marks this entry and the last one as granted.
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.PatientRights.Read.ToString(),
                Value = (int)DataAccess.Domain.PatientRights.Read,
                IsGranted = rights.HasFlag(DataAccess.Domain.PatientRights.Read)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.PatientRights.Delete.ToString(),
                Value = (int)DataAccess.Domain.PatientRights.Delete,
                IsGranted = rights.HasFlag(DataAccess.Domain.PatientRights.Delete)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.PatientRights.Update.ToString(),
                Value = (int)DataAccess.Domain.PatientRights.Update,
                IsGranted = rights.HasFlag(DataAccess.Domain.PatientRights.Update)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.PatientRights.Merge.ToString(),
                Value = (int)DataAccess.Domain.PatientRights.Merge,
                IsGranted = rights.HasFlag(DataAccess.Domain.PatientRights.Merge)
            });

            return result;
        }

        /// <summary>
        /// Follows the same fixed-list pattern for the four wound flags: Read, Delete, Archive and
        /// AddNote. The result fills the DTO list named WoundsRights.
        /// </summary>
        public static List<RightDto> MapWoundsRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.WoundRights.None;
            if (permissions != null)
            {
                rights = permissions.WoundRights;
            }

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.WoundRights.Read.ToString(),
                Value = (int)DataAccess.Domain.WoundRights.Read,
                IsGranted = rights.HasFlag(DataAccess.Domain.WoundRights.Read)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.WoundRights.Delete.ToString(),
                Value = (int)DataAccess.Domain.WoundRights.Delete,
                IsGranted = rights.HasFlag(DataAccess.Domain.WoundRights.Delete)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.WoundRights.Archive.ToString(),
                Value = (int)DataAccess.Domain.WoundRights.Archive,
                IsGranted = rights.HasFlag(DataAccess.Domain.WoundRights.Archive)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.WoundRights.AddNote.ToString(),
                Value = (int)DataAccess.Domain.WoundRights.AddNote,
                IsGranted = rights.HasFlag(DataAccess.Domain.WoundRights.AddNote)
            });

            return result;
        }

        /// <summary>
        /// Emits six entries in the order Read, Update, Delete, Create, PortalRights,
        /// AdvancedTrainingAdministration. A null source gives six ungranted entries.
        /// </summary>
        public static List<RightDto> MapUsersRights(DataAccess.Domain.IUserPermissions permission)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.UserRights.None;
            if (permission != null)
            {
                rights = permission.UserRights;
            }

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UserRights.Read.ToString(),
                Value = (int)DataAccess.Domain.UserRights.Read,
                IsGranted = rights.HasFlag(DataAccess.Domain.UserRights.Read)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UserRights.Update.ToString(),
                Value = (int)DataAccess.Domain.UserRights.Update,
                IsGranted = rights.HasFlag(DataAccess.Domain.UserRights.Update)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UserRights.Delete.ToString(),
                Value = (int)DataAccess.Domain.UserRights.Delete,
                IsGranted = rights.HasFlag(DataAccess.Domain.UserRights.Delete)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UserRights.Create.ToString(),
                Value = (int)DataAccess.Domain.UserRights.Create,
                IsGranted = rights.HasFlag(DataAccess.Domain.UserRights.Create)
            });            
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UserRights.PortalRights.ToString(),
                Value = (int)DataAccess.Domain.UserRights.PortalRights,
                IsGranted = rights.HasFlag(DataAccess.Domain.UserRights.PortalRights)
            });
            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UserRights.AdvancedTrainingAdministration.ToString(),
                Value = (int)DataAccess.Domain.UserRights.AdvancedTrainingAdministration,
                IsGranted = rights.HasFlag(DataAccess.Domain.UserRights.AdvancedTrainingAdministration)
            });

            return result;
        }

        /// <summary>
        /// Only EditUnits is exposed, so the list always holds exactly one entry, granted or not.
        /// </summary>
        public static List<RightDto> MapUnitRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.UnitRights.None;
            if (permissions != null)
            {
                rights = permissions.UnitRights;
            }

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.UnitRights.EditUnits.ToString(),
                Value = (int)DataAccess.Domain.UnitRights.EditUnits,
                IsGranted = rights.HasFlag(DataAccess.Domain.UnitRights.EditUnits)
            });

            return result;
        }

        /// <summary>
        /// Builds one entry per non-None OrganizationRights value, in the order
        /// EnumExtensions.GetEnumValues returns them. The list's length therefore follows the enum
        /// rather than a fixed set.
        /// </summary>
        public static List<RightDto> MapAdministrationRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.OrganizationRights.None;
            if (permissions != null)
            {
                rights = permissions.OrganizationRights;
            }

            // None is skipped. If it is zero, HasFlag(None) is true for any value, and None would
            // otherwise appear as granted.
            var rightValues = EnumExtensions.GetEnumValues<DataAccess.Domain.OrganizationRights>()
                .Where(r => r != DataAccess.Domain.OrganizationRights.None)
                .ToArray();

            foreach (var rightValue in rightValues)
            {
                result.Add(new RightDto
                {
                    Name = rightValue.ToString(),
                    Value = (int)rightValue,
                    IsGranted = rights.HasFlag(rightValue)
                });
            }

            return result;
        }

        /// <summary>
        /// Replaces all nine rights lists on target from one permissions source; any earlier lists
        /// are overwritten, not merged. target must not be null. A null from leaves every entry
        /// ungranted, because each mapper falls back to None.
        /// </summary>
        public static void MapAllRights(DataAccess.Domain.IUserPermissions from, RoleDto target)
        {
            // ProductRights go into SilhouetteRights, WoundRights into WoundsRights and
            // OrganizationRights into AdministrationRights. The Get*Rights methods read the same
            // lists back.
            target.SilhouetteRights = MapSilhouetteRights(from);
            target.PatientRights = MapPatientRights(from);
            target.WoundsRights = MapWoundsRights(from);
            target.AssessmentRights = MapAssessmentRights(from);
            target.OrderRights = MapOrderRights(from);
            target.ImagingRights = MapImagingRights(from);
            target.UsersRights = MapUsersRights(from);
            target.UnitRights = MapUnitRights(from);
            target.AdministrationRights = MapAdministrationRights(from);
        }

        /// <summary>
        /// Emits seven fixed entries: ReadResults, ExportResults, Stop, ReAssessment, Archive,
        /// Retire and IsAdministrator, the same set that GetAssessmentRights reads back.
        /// </summary>
        public static List<RightDto> MapAssessmentRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.AssessmentRights.None;

            if (permissions != null)
            {
                rights = permissions.AssessmentRights;
            }

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.ReadResults.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.ReadResults,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.ReadResults)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.ExportResults.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.ExportResults,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.ExportResults)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.Stop.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.Stop,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.Stop)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.ReAssessment.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.ReAssessment,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.ReAssessment)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.Archive.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.Archive,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.Archive)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.Retire.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.Retire,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.Retire)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.AssessmentRights.IsAdministrator.ToString(),
                Value = (int)DataAccess.Domain.AssessmentRights.IsAdministrator,
                IsGranted = rights.HasFlag(DataAccess.Domain.AssessmentRights.IsAdministrator)
            });

            return result;
        }

        /// <summary>
        /// Enumeration-driven like MapAdministrationRights. The null-coalescing on the first line
        /// does the job of the if-block that the fixed-list mappers use for a null source.
        /// </summary>
        public static List<RightDto> MapOrderRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var orderRights = permissions?.OrderRights ?? DataAccess.Domain.OrderRights.None;
            return EnumExtensions.GetEnumValues<DataAccess.Domain.OrderRights>()
                .Where(r => r != DataAccess.Domain.OrderRights.None)
                .Select(r => new RightDto
                {
                    Name = r.ToString(),
                    Value = (int)r,
                    IsGranted = orderRights.HasFlag(r)
                })
                .ToList();
        }

        /// <summary>
        /// Same as MapOrderRights but for ImagingRights. GetImagingRights reads the resulting list
        /// back over the same set of values.
        /// </summary>
        public static List<RightDto> MapImagingRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var imagingRights = permissions?.ImagingRights ?? DataAccess.Domain.ImagingRights.None;
            return EnumExtensions.GetEnumValues<DataAccess.Domain.ImagingRights>()
                .Where(r => r != DataAccess.Domain.ImagingRights.None)
                .Select(r => new RightDto
                {
                    Name = r.ToString(),
                    Value = (int)r,
                    IsGranted = imagingRights.HasFlag(r)
                })
                .ToList();
        }

        /// <summary>
        /// Always emits three entries, CheckListDefinitionUpdate, ProtocolAdmin and ChecklistAdmin,
        /// granted or not. A fourth CollaborationUser entry is added only when that flag is held,
        /// so the list has three or four entries.
        /// </summary>
        public static List<RightDto> MapSilhouetteRights(DataAccess.Domain.IUserPermissions permissions)
        {
            var result = new List<RightDto>();

            var rights = DataAccess.Domain.ProductRights.None;
            if (permissions != null)
            {
                rights = permissions.ProductRights;
            }

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.ProductRights.CheckListDefinitionUpdate.ToString(),
                Value = (int)DataAccess.Domain.ProductRights.CheckListDefinitionUpdate,
                IsGranted = rights.HasFlag(DataAccess.Domain.ProductRights.CheckListDefinitionUpdate)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.ProductRights.ProtocolAdmin.ToString(),
                Value = (int)DataAccess.Domain.ProductRights.ProtocolAdmin,
                IsGranted = rights.HasFlag(DataAccess.Domain.ProductRights.ProtocolAdmin)
            });

            result.Add(new RightDto
            {
                Name = DataAccess.Domain.ProductRights.ChecklistAdmin.ToString(),
                Value = (int)DataAccess.Domain.ProductRights.ChecklistAdmin,
                IsGranted = rights.HasFlag(DataAccess.Domain.ProductRights.ChecklistAdmin)
            });

            // CollaborationUser is listed only when held, so clients never see it as an ungranted
            // option. IsGranted is set to true directly because this condition has already checked
            // the flag.
            if (rights.HasFlag(DataAccess.Domain.ProductRights.CollaborationUser))
            {
                result.Add(new RightDto
                {
                    Name = DataAccess.Domain.ProductRights.CollaborationUser.ToString(),
                    Value = (int)DataAccess.Domain.ProductRights.CollaborationUser,
                    IsGranted = true
                });
            }

            return result;
        }

        /// <summary>
        /// Extension method that returns a new list of the granted entries in their original order
        /// and leaves the source list unchanged. A null list throws ArgumentNullException from
        /// Where.
        /// </summary>
        public static List<RightDto> KeepGrantedOnly(this List<RightDto> rights)
        {
            return rights.Where(r => r.IsGranted)
                .ToList();
        }
    }
}
