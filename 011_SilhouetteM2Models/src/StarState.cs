/*
 * A session snapshot: an optional patient, a staff user id, the application mode, a mute flag and
 * a time stamp.
 */
namespace Silhouette.M2.Models
{
    using System;
    using Silhouette.Shared;

    public class StarState
    {
        public PatientDto? Patient { get; set; }

        public Guid StaffUserId { get; set; }

        /// <summary>
        /// Defaults to Normal, the zero member of ApplicationMode.
        /// </summary>
        public ApplicationMode Mode { get; set; }

        public bool Muted { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
