/*
 * Holds a staff user's rights grouped by area, in the same shape as the role rights, plus two
 * read-only members marked obsolete.
 */
using System;
using System.Collections.Generic;
using Silhouette.Shared;

namespace Silhouette.Api.Admin.Dtos
{
    public class StaffUserRightsDto
    {
        /// <summary>
        /// Every list except ImagingRights starts empty, so callers can add to it directly;
        /// ImagingRights stays null until it is assigned.
        /// </summary>
        public StaffUserRightsDto()
        {
            AssessmentTypeIds = new List<Guid>();
            SilhouetteRights = new List<RightDto>();
            PatientRights = new List<RightDto>();
            WoundsRights = new List<RightDto>();
            AssessmentRights = new List<RightDto>();
            OrderRights = new List<RightDto>();
            UsersRights = new List<RightDto>();
            UnitRights = new List<RightDto>();
            AdministrationRights = new List<RightDto>();
        }

        /// <summary>
        /// This property is get-only with an initialiser, so each instance gets a fresh random Guid
        /// that cannot be changed afterwards, and Name below is always the empty string. Obsolete
        /// makes any use raise a compiler warning.
        /// </summary>
        [Obsolete("Required for API V3 compatibility")]
        public Guid Id { get; } = Guid.NewGuid();

        [Obsolete("Required for API V3 compatibility")]
        public string Name { get; } = string.Empty;

        public UserType Type { get; set; }

        public List<Guid> AssessmentTypeIds { get; set; }

        public List<RightDto> SilhouetteRights { get; set; }

        public List<RightDto> PatientRights { get; set; }

        public List<RightDto> WoundsRights { get; set; }

        public List<RightDto> AssessmentRights { get; set; }

        public List<RightDto> ImagingRights { get; set; }

        public List<RightDto> OrderRights { get; set; }

        public List<RightDto> UsersRights { get; set; }

        public List<RightDto> UnitRights { get; set; }

        public List<RightDto> AdministrationRights { get; set; }
    }
}
