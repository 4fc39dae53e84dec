/*
 * Describes a role: its name and description, rights grouped by area, and the assessment types,
 * assignable roles, dashboards and external provider keys linked to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Silhouette.Shared;

namespace Silhouette.Api.Admin.Dtos
{
    public class RoleDto
    {
        /// <summary>
        /// Id is nullable, so a role body can be sent without one.
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Required rejects a null or empty Name, and both Name and Description are capped at 128
        /// characters.
        /// </summary>
        [Required]
        [MaxLength(128)]
        public string Name { get; set; }

        [MaxLength(128)]
        public string Description { get; set; }

        public bool HasActiveUsers { get; set; }

        /// <summary>
        /// None of the rights or id lists is initialised, so any group left out of a body is null
        /// rather than empty.
        /// </summary>
        public List<RightDto> SilhouetteRights { get; set; }

        public List<RightDto> PatientRights { get; set; }

        public List<RightDto> WoundsRights { get; set; }

        public List<RightDto> AssessmentRights { get; set; }

        public List<RightDto> OrderRights { get; set; }

        public List<RightDto> ImagingRights { get; set; }

        public List<RightDto> UsersRights { get; set; }

        public List<RightDto> UnitRights { get; set; }

        public List<RightDto> AdministrationRights { get; set; }

        public List<Guid> AssessmentTypeIds { get; set; }

        public UserType Type { get; set; }

        public List<Guid> AssignableRoleIds { get; set; }

        public List<Guid> DashboardIds { get; set; }

        public List<ExternalAuthenticationProviderKeyDto> ExternalAuthenticationProviderKeys { get; set; }
    }
}
