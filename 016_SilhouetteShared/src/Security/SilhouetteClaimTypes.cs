namespace Silhouette.Shared.Security
{
    /// <summary>
    /// Helper that define claim types we can have for our principal/identity.
    /// </summary>
    public static class SilhouetteClaimTypes
    {
        /// <summary>
        /// "sub" comes first when reading the user id, and "id" is only the fallback.
        /// </summary>
        public const string Subject = "sub";
        public const string StaffUserId = "id";
        public const string ClientId = "client_id";

        /// <summary>
        /// A principal is a system client only when this claim has the value "true".
        /// </summary>
        public const string SystemClient = "client_system";
        public const string SystemClientNoPrefix = "system";
        public const string StaffUserType = "staff_user_type";
        public const string Scope = "scope";

        public const string SecurityStamp = "security_stamp";
    }
}
