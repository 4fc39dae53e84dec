/*
 * Describes a unit with a required Name of at most 128 characters, an optional Address, a nullable
 * usage flag and the ShowOrders switch.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin.Dtos
{
    public class UnitDto
    {
        public Guid? Id { get; set; }

        [Required]
        [MaxLength(128)]
        public string Name { get; set; }

        public bool? IsUsedByActivePatients { get; set; }

        [MaxLength(128)]
        public string Address { get; set; }

        public bool ShowOrders { get; set; }
    }
}
