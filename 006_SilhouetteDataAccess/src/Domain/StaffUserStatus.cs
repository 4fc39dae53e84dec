namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The status of a staff user account.
    /// </summary>
    public enum StaffUserStatus
    {
        /// <summary>
        /// Disabled is 0, so an unset status leaves the account disabled rather than enabled.
        /// </summary>
        Disabled = 0,
        Enabled = 1,
        Locked = 2,
    }
}
