/*
 * An immutable set of token strings, with the access token's expiry and the time they were issued.
 * GetClaimsPrincipalFromIdentityToken decodes the identity token's JWT payload without validating
 * its signature. It returns null for an empty token, a token that fails to parse, or one with no
 * claims.
 */
namespace Silhouette.Connect.Authentication
{
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Security.Claims;
    using log4net;
    using NodaTime;

    public class Tokens
    {
        public Tokens(string accessToken, Instant accessTimeExpiration, string refreshToken, string identityToken, Instant issuedAt)
        {
            this.AccessToken = accessToken;
            this.AccessTimeExpiration = accessTimeExpiration;
            this.RefreshToken = refreshToken;
            this.IdentityToken = identityToken;
            this.IssuedAt = issuedAt;
        }

        public string AccessToken { get; }

        public Instant AccessTimeExpiration { get; }

        public string RefreshToken { get; }

        public string IdentityToken { get; }

        public Instant IssuedAt { get; }

        public ClaimsPrincipal GetClaimsPrincipalFromIdentityToken()
        {
            if (string.IsNullOrEmpty(this.IdentityToken))
            {
                return null;
            }

            try
            {
                var readToken = new JwtSecurityTokenHandler();
                var jwtToken = readToken.ReadJwtToken(this.IdentityToken);

                // The principal gets a single identity built from every claim in the token, with
                // no authentication type set.
                return jwtToken.Claims?.Any() == true
                    ? new ClaimsPrincipal(new[] { new ClaimsIdentity(jwtToken.Claims) })
                    : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
