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

        /// <summary>The home user service's name for <see cref="Granted"/>.</summary>
        Active = Granted,

        /// <summary>Access is held back for now; only an administrator sets it back to Active.</summary>
        Suspended = 3,

        /// <summary>The access has run out; it can only be suspended.</summary>
        Expired = 4,

        /// <summary>
        /// The user found the patient by a match only, so names, birth dates and identifiers are
        /// shown shortened.
        /// </summary>
        PatientMatch = 5,
    }
}
