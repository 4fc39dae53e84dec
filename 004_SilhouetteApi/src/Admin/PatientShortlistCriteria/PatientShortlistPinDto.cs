/*
 * Result of a pin toggle: whether the given patient is pinned for the given staff user.
 */
using System;

namespace Silhouette.Api.Admin.PatientShortlistCriteria
{
    public class PatientShortlistPinDto
    {
        public bool IsPinned { get; set; }

        public Guid PatientId { get; set; }

        public Guid StaffUserId { get; set; }
    }
}
