using Silhouette.Connect.Authentication;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// An online login keeps its tokens, encrypted for the Windows user, in the user's isolated storage, so the next
    /// start can sign in offline; choosing a mode clears them.
    /// </summary>
    public class TokenPersistenceTests
    {
        [Fact]
        public void Tokens_persisted_after_login_are_read_back_until_cleared()
        {
            var service = new TokenPersistenceService(new IsolatedStorageProvider());
            service.ClearPersistedTokens();
            Assert.Null(service.ReadPersistedTokens());

            service.PersistTokens(new PersistedTokens { RefreshToken = "refresh-1", IdentityToken = "identity-1" });
            PersistedTokens read = service.ReadPersistedTokens();
            Assert.Equal("refresh-1", read.RefreshToken);
            Assert.Equal("identity-1", read.IdentityToken);

            // A later login replaces what the earlier one stored.
            service.PersistTokens(new PersistedTokens { RefreshToken = "refresh-2", IdentityToken = "identity-2" });
            Assert.Equal("refresh-2", service.ReadPersistedTokens().RefreshToken);

            service.ClearPersistedTokens();
            Assert.Null(service.ReadPersistedTokens());
        }
    }
}
