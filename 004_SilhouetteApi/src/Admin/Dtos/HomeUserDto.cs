/*
 * Extends UserDto with the patients linked to a home user and each link's access status; the list
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.Dtos
{
    public class HomeUserDto : UserDto
    {
        public List<HomeUserPatientDto> AssociatedPatients { get; set; } = new List<HomeUserPatientDto>();
    }

    public class HomeUserPatientDto
    {
        public Guid PatientId { get; set; }

        public StaffUserPatientAccessStatus AccessStatus { get; set; }
    }
}
