namespace Silhouette.Api.Security.Authorization
{
    /// <summary>
    /// Enum for specifying the types of rights that can be requested for authorization.
    /// </summary>
    public enum RequireRights
    {
        /// <summary>
        /// Represents a condition in which the user has any of the specified rights.
        /// </summary>
        Any,

        /// <summary>
        /// Represents a condition in which the user has all of the specified rights.
        /// </summary>
        All
    }
}
