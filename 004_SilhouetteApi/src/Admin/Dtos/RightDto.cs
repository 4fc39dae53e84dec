/*
 * Describes one right by its numeric Value, its Name and whether it is granted; Required rejects a
 * null or empty Name.
 */
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.Dtos
{
    public class RightDto
    {
        [Required]
        public bool IsGranted { get; set; }

        [Required]
        public int Value { get; set; }

        [Required]
        public string Name { get; set; }
    }
}
