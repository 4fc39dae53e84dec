/*
 * Represents an identity client configuration row: client strings, consent and claim flags,
 * integer settings such as the token lifetimes, an allowedScopes string and a serverChangeDate.
 * Unlike the sync rows, it has no modSyncState or isDeleted, and its constructor takes only id and
 * change date. ToString and Clone cover every property. Equals and GetHashCode cover all of them
 * except serverChangeDate, so re-stamping the date keeps two rows equal.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class IdentityClient_rowdata : RowDataBase
    {
        public Guid id { get; set; }
		public bool enabled { get; set; }
		public string clientId { get; set; }
		public string clientName { get; set; }
		public string clientSecret { get; set; }
		public string clientUri { get; set; }
		public string logoUri { get; set; }
		public bool requireConsent { get; set; }
		public bool allowRememberConsent { get; set; }
		/// <summary>
		/// Stored as a raw int, and nothing in this class checks its range.
		/// </summary>
		public int flow { get; set; }
		/// <summary>
		/// The lifetime values are plain ints with no unit or bound enforced here, and each starts
		/// at 0 after construction.
		/// </summary>
		public int identityTokenLifetime { get; set; }
		public int accessTokenLifetime { get; set; }
		public int authorizationCodeLifetime { get; set; }
		public int absoluteRefreshTokenLifetime { get; set; }
		public int slidingRefreshTokenLifetime { get; set; }
		public int refreshTokenUsage { get; set; }
		public int refreshTokenExpiration { get; set; }
		public int accessTokenType { get; set; }
		public bool enableLocalLogin { get; set; }
		public bool includeJwtId { get; set; }
		public bool alwaysSendClientClaims { get; set; }
		public bool prefixClientClaims { get; set; }
		public bool updateAccessTokenClaimsOnRefresh { get; set; }
		/// <summary>
		/// Printed and copied, but left out of Equals and GetHashCode.
		/// </summary>
		public Instant serverChangeDate { get; set; }
		/// <summary>
		/// Held as a single string, so its internal format is up to the code that writes it.
		/// </summary>
		public string allowedScopes { get; set; }

		/// <summary>
		/// The default constructor draws a random id and sets Instant.MinValue. The other
		/// constructor leaves all flags false, all ints 0 and all strings null.
		/// </summary>
		public IdentityClient_rowdata() : this(Guid.NewGuid(), Instant.MinValue) {}

		public IdentityClient_rowdata(Guid id, Instant serverChangeDate)
		{
            this.id = id;
			this.serverChangeDate = serverChangeDate;
		}
		
		/// <summary>
		/// Prints every property in declaration order. Null strings append nothing, so a missing
		/// clientUri shows as " clientUri:" followed directly by the next label.
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" enabled:").Append(enabled.ToString());
			sb.Append(" clientId:").Append(clientId);
			sb.Append(" clientName:").Append(clientName);
			sb.Append(" clientSecret:").Append(clientSecret);
			sb.Append(" clientUri:").Append(clientUri);
			sb.Append(" logoUri:").Append(logoUri);
			sb.Append(" requireConsent:").Append(requireConsent.ToString());
			sb.Append(" allowRememberConsent:").Append(allowRememberConsent.ToString());
			sb.Append(" flow:").Append(flow.ToString());
			sb.Append(" identityTokenLifetime:").Append(identityTokenLifetime.ToString());
			sb.Append(" accessTokenLifetime:").Append(accessTokenLifetime.ToString());
			sb.Append(" authorizationCodeLifetime:").Append(authorizationCodeLifetime.ToString());
			sb.Append(" absoluteRefreshTokenLifetime:").Append(absoluteRefreshTokenLifetime.ToString());
			sb.Append(" slidingRefreshTokenLifetime:").Append(slidingRefreshTokenLifetime.ToString());
			sb.Append(" refreshTokenUsage:").Append(refreshTokenUsage.ToString());
			sb.Append(" refreshTokenExpiration:").Append(refreshTokenExpiration.ToString());
			sb.Append(" accessTokenType:").Append(accessTokenType.ToString());
			sb.Append(" enableLocalLogin:").Append(enableLocalLogin.ToString());
			sb.Append(" includeJwtId:").Append(includeJwtId.ToString());
			sb.Append(" alwaysSendClientClaims:").Append(alwaysSendClientClaims.ToString());
			sb.Append(" prefixClientClaims:").Append(prefixClientClaims.ToString());
			sb.Append(" updateAccessTokenClaimsOnRefresh:").Append(updateAccessTokenClaimsOnRefresh.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" allowedScopes:").Append(allowedScopes);
			return sb.ToString();
		}
		
		/// <summary>
		/// Shallow returns MemberwiseClone. Otherwise all 25 properties are copied onto a
		/// default-built instance, whose generated id is overwritten so the copy keeps this row's
		/// id.
		/// </summary>
		public IdentityClient_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (IdentityClient_rowdata) MemberwiseClone();
		    }

			IdentityClient_rowdata clone = new IdentityClient_rowdata();
			clone.id = id;
			clone.enabled = enabled;
			clone.clientId = clientId;
			clone.clientName = clientName;
			clone.clientSecret = clientSecret;
			clone.clientUri = clientUri;
			clone.logoUri = logoUri;
			clone.requireConsent = requireConsent;
			clone.allowRememberConsent = allowRememberConsent;
			clone.flow = flow;
			clone.identityTokenLifetime = identityTokenLifetime;
			clone.accessTokenLifetime = accessTokenLifetime;
			clone.authorizationCodeLifetime = authorizationCodeLifetime;
			clone.absoluteRefreshTokenLifetime = absoluteRefreshTokenLifetime;
			clone.slidingRefreshTokenLifetime = slidingRefreshTokenLifetime;
			clone.refreshTokenUsage = refreshTokenUsage;
			clone.refreshTokenExpiration = refreshTokenExpiration;
			clone.accessTokenType = accessTokenType;
			clone.enableLocalLogin = enableLocalLogin;
			clone.includeJwtId = includeJwtId;
			clone.alwaysSendClientClaims = alwaysSendClientClaims;
			clone.prefixClientClaims = prefixClientClaims;
			clone.updateAccessTokenClaimsOnRefresh = updateAccessTokenClaimsOnRefresh;
			clone.serverChangeDate = serverChangeDate;
			clone.allowedScopes = allowedScopes;
			return clone;
		}

		public override bool Equals(object obj)
		{
			// Null or another type goes to the base class's Equals. After that, the checks stop at
			// the first property that differs.
			var that = obj as IdentityClient_rowdata;
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			if(!enabled.Equals(that.enabled)) return false;
			if(!string.Equals(clientId, that.clientId, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(clientName, that.clientName, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(clientSecret, that.clientSecret, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(clientUri, that.clientUri, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(logoUri, that.logoUri, System.StringComparison.Ordinal)) return false;
			if(!requireConsent.Equals(that.requireConsent)) return false;
			if(!allowRememberConsent.Equals(that.allowRememberConsent)) return false;
			// flow and the other int settings compare by exact value.
			if(!flow.Equals(that.flow)) return false;
			if(!identityTokenLifetime.Equals(that.identityTokenLifetime)) return false;
			if(!accessTokenLifetime.Equals(that.accessTokenLifetime)) return false;
			if(!authorizationCodeLifetime.Equals(that.authorizationCodeLifetime)) return false;
			if(!absoluteRefreshTokenLifetime.Equals(that.absoluteRefreshTokenLifetime)) return false;
			if(!slidingRefreshTokenLifetime.Equals(that.slidingRefreshTokenLifetime)) return false;
			if(!refreshTokenUsage.Equals(that.refreshTokenUsage)) return false;
			if(!refreshTokenExpiration.Equals(that.refreshTokenExpiration)) return false;
			if(!accessTokenType.Equals(that.accessTokenType)) return false;
			if(!enableLocalLogin.Equals(that.enableLocalLogin)) return false;
			if(!includeJwtId.Equals(that.includeJwtId)) return false;
			if(!alwaysSendClientClaims.Equals(that.alwaysSendClientClaims)) return false;
			if(!prefixClientClaims.Equals(that.prefixClientClaims)) return false;
			if(!updateAccessTokenClaimsOnRefresh.Equals(that.updateAccessTokenClaimsOnRefresh)) return false;
			// allowedScopes is compared as one ordinal string, so any difference in letter case,
			// order or spacing inside it makes the rows unequal.
			if(!string.Equals(allowedScopes, that.allowedScopes, System.StringComparison.Ordinal)) return false;
			return true;
		}
		
		/// <summary>
		/// Each property from Equals is XORed in, and null strings are skipped. An int's hash is
		/// its own value, so identityTokenLifetime 300 and accessTokenLifetime 3600 together add
		/// 300 ^ 3600 = 3900. Two ints holding the same value cancel: 300 ^ 300 = 0. Swapping
		/// values between two int fields leaves the hash unchanged, and Equals then tells such rows
		/// apart.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			result = result ^ enabled.GetHashCode();
			if (clientId != null)
				result = result ^ clientId.GetHashCode();
			if (clientName != null)
				result = result ^ clientName.GetHashCode();
			if (clientSecret != null)
				result = result ^ clientSecret.GetHashCode();
			if (clientUri != null)
				result = result ^ clientUri.GetHashCode();
			if (logoUri != null)
				result = result ^ logoUri.GetHashCode();
			result = result ^ requireConsent.GetHashCode();
			result = result ^ allowRememberConsent.GetHashCode();
			result = result ^ flow.GetHashCode();
			result = result ^ identityTokenLifetime.GetHashCode();
			result = result ^ accessTokenLifetime.GetHashCode();
			result = result ^ authorizationCodeLifetime.GetHashCode();
			result = result ^ absoluteRefreshTokenLifetime.GetHashCode();
			result = result ^ slidingRefreshTokenLifetime.GetHashCode();
			result = result ^ refreshTokenUsage.GetHashCode();
			result = result ^ refreshTokenExpiration.GetHashCode();
			result = result ^ accessTokenType.GetHashCode();
			result = result ^ enableLocalLogin.GetHashCode();
			result = result ^ includeJwtId.GetHashCode();
			result = result ^ alwaysSendClientClaims.GetHashCode();
			result = result ^ prefixClientClaims.GetHashCode();
			result = result ^ updateAccessTokenClaimsOnRefresh.GetHashCode();
			if (allowedScopes != null)
				result = result ^ allowedScopes.GetHashCode();
			return result;
		}

    }
}
