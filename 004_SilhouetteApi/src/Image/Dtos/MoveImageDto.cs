/*
 * Request to move an image to another patient; version, destination and a reason of at most 256
 * characters are all required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess.Framework;

namespace Silhouette.Api.Image.Dtos
{
    public class MoveImageDto : IVersioned
    {
        [Required]
        public long Version { get; set; }

        [Required]
        public Guid DestinationPatientId { get; set; }

        [Required]
        [StringLength(256)]
        public string Reason { get; set; }
    }
}
