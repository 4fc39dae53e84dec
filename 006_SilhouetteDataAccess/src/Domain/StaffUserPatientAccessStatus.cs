namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The status of a staff user's access to a patient.
    /// </summary>
    public enum StaffUserPatientAccessStatus
    {
        /// <summary>
        /// Pending is 0, the default, so a new record starts out without access being granted.
        /// </summary>
        Pending = 0,
        Granted = 1,
        Revoked = 2,
    }
}
