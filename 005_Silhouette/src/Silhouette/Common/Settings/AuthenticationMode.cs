namespace Silhouette.Common.Settings
{
    /// <summary> The authentication modes that Silhouette supports. </summary>
    public enum AuthenticationMode
    {
        /// <summary> Only manual authentication is supported. </summary>
        ManualAuthenticationOnly,

        /// <summary> Auto authentication is supported, but so is manual which should be falled back to on failure. </summary>
        AutomaticAndManualAuthentication,

        /// <summary> Only automatic authentication is supported. Basically kiosk mode. </summary>
        AutomaticAuthenticationOnly,

        /// <summary>Same as <see cref="ManualAuthenticationOnly"/>: a password is always required.</summary>
        PasswordRequired = ManualAuthenticationOnly
    }
}
