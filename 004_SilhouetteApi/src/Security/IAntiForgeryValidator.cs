namespace Silhouette.Api.Security
{
    /// <summary>
    /// Validates the anti forgery tokens passed within a request
    /// </summary>
    public interface IAntiForgeryValidator
    {
        /// <summary>
        /// Validates the cookie and token
        /// </summary>
        bool Validate(string cookieToken, string formToken);
    }
}
