namespace Silhouette.License
{
    /// <summary>
    /// Outcome of validating a licence. Only Valid lets the licence be used.
    /// </summary>
    public enum LicenseState
    {
        Valid,
        Expired,
        NotForThisDevice,
        TamperedWith
    }
}
