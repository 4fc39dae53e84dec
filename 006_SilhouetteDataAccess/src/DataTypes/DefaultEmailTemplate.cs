namespace Silhouette.DataAccess.DataTypes
{
    /// <summary>
    /// Built-in email templates; the numeric values may be stored.
    /// </summary>
    public enum DefaultEmailTemplate
    {
        Assessment = 0,
        HomeUser = 1,
        ClinicalUser = 2,
        PasswordReset = 3,
        SurfaceModelingServiceCertificateExpiring = 4,
        SurfaceModelingServiceCertificateExpired = 5,

        /// <summary>The assessment action service's name for <see cref="Assessment"/>.</summary>
        Default = Assessment
    }
}
