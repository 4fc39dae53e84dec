namespace Silhouette.Common.Util
{
    /// <summary>
    /// Represents types of database interactions for the sync tables.
    /// </summary>
    public enum PartType
    {
        Patient,
        Assessment,
        Wound,
        Notes,
        System,
        Order,
    }
}
