namespace Silhouette.DataAccess.DataTypes
{
    /// <summary>
    /// NotFound is zero, the default value of an unset status.
    /// </summary>
    public enum DomainObjectStatus
    {
        NotFound = 0,
        Active = 1,
        Inactive = 2,
        Merged = 3
    }
}
