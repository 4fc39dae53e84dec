using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin;

/// <summary>
/// Represents an email recipient group for use as targets for notifications.
/// </summary>
public class EmailRecipientGroupDto
{
    public EmailRecipientGroupDto()
    {
        // Starts as an empty list so a body that leaves out MemberIds gives an empty list, not
        // null.
        MemberIds = new List<System.Guid>();
    }
    
    /// <summary>
    /// Must be null when creating a group and set when updating one; the controller enforces both
    /// rules.
    /// </summary>
    public System.Guid? Id { get; set; }

    [Required]
    [MaxLength(128)]
    public string Name { get; set; }

    [MaxLength(255)]
    public string Description { get; set; }

    /// <summary>
    /// Gets the total members contained in this group.
    /// </summary>
    public int TotalMembers { get; set; }
    
    public List<System.Guid> MemberIds { get; set; }
}
