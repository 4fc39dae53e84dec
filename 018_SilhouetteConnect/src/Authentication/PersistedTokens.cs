/*
 * Plain data that TokenPersistenceService writes as encrypted JSON; it holds no access token.
 */
namespace Silhouette.Connect.Authentication
{
    using NodaTime;

    public class PersistedTokens
    {
        public string RefreshToken { get; set; }
        public string IdentityToken { get; set; }
        public Instant IssuedAt { get; set; }
    }
}
