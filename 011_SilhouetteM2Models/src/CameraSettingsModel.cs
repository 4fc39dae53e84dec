/*
 * Wraps a CameraSettingsDto with a browser connection id, a date, a checksum, version strings and
 * an application type.
 */
namespace Silhouette.M2.Models
{
    using System;

    using Silhouette.Shared;

    public class CameraSettingsModel
    {
        public string? BrowserConnectionId { get; set; }

        public DateTime Date { get; set; }

        public string? Checksum { get; set; }

        public string? BaseVersion { get; set; }

        public string? PatchVersion { get; set; }

        public ApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Declared without '?' and never initialized here, so a new instance holds null until a
        /// value is assigned.
        /// </summary>
        public CameraSettingsDto CameraSettings { get; set; }
    }
}
