namespace Silhouette.Connect.Authentication
{
    using log4net;

    public static partial class OidcCallbackHandler
    {
        /// <summary>
        /// Created once per process and named after the handler type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(OidcCallbackHandler));
    }
}
