/*
 * Carries an access group through the admin API: an optional id, a name that is required and at
 * most 128 characters, an optional description of at most 128, two flags, its units, its external
 * provider keys, and an optional unit count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin.Dtos;

public class AccessGroupDto
{
    public Guid? Id { get; set; }

    [Required]
    [MaxLength(128)]
    public string Name { get; set; }

    [MaxLength(128)]
    public string Description { get; set; }
    public bool CanAccessAllUnits { get; set; }
    public bool HasActiveUsers { get; set; }
    public List<UnitDto> Units { get; set; }
    public List<ExternalAuthenticationProviderKeyDto> ExternalAuthenticationProviderKeys { get; set; }
    public int? UnitCount { get; set; }
}
