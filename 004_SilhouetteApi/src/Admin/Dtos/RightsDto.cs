/*
 * Groups rights into one list per area. No list is initialised, so an omitted group is null, and
 * unlike RoleDto there are no order or imaging groups.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.Dtos
{
    public class RightsDto
    {
        public List<RightDto> AdministrationRights { get; set; }

        public List<RightDto> AssessmentRights { get; set; }

        public List<RightDto> PatientRights { get; set; }

        public List<RightDto> SilhouetteRights { get; set; }

        public List<RightDto> WoundsRights { get; set; }

        public List<RightDto> UnitRights { get; set; }

        public List<RightDto> UsersRights { get; set; }
    }
}
