/*
 * Carries a browser client's reported state (optional patient, mode, mute flag, timestamp) into
 * WebsiteHub.UpdateState.
 */
using System;

using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Dtos
{
    public class ClientStateDto
    {
        public Guid? PatientId { get; set; }

        public ApplicationMode Mode { get; set; }

        public bool Muted { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
