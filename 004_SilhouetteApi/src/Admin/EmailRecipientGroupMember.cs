/*
 * Holds one group member's staff user details as settable properties, with Status typed as the
 * StaffUserStatus enum rather than a number.
 */
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

public class EmailRecipientGroupMember
{
    public System.Guid StaffUserId { get; set; }
    
    public string UserName { get; set; }
    
    public string EmailAddress { get; set; }
    
    public StaffUserStatus Status { get; set; }
    
    public string FirstName { get; set; }
    
    public string MiddleName { get; set; }
    
    public string LastName { get; set; }
}
