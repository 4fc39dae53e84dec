namespace Silhouette.Shared
{
    /// <summary>
    /// This is used instead of <see cref="Security.SilhouetteUserInfo.UserType"/>
    /// because that class has client and system users too
    /// This class is just staff users - does not even have an unknown
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Members are parsed by name, or by number from the staff_user_type claim, so do not
        /// rename or reorder them.
        /// </summary>
        Clinical,
        HomeUser
    }
}
