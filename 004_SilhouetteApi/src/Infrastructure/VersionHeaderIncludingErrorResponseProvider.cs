/*
 * Extends the default versioning error response so that error responses also carry
 * api-supported-versions and api-deprecated-versions headers. The versions come from the versioned
 * API explorer, which uses the descriptions of the GET ping endpoint as the list of versions the
 * API serves.
 */
using System.Linq;
using Microsoft.Web.Http;
using Microsoft.Web.Http.Versioning;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Microsoft.Web.Http.Description;

namespace Silhouette.Api.Infrastructure
{
	public class VersionHeaderIncludingErrorResponseProvider : DefaultErrorResponseProvider
	{
		const string ApiSupportedVersions = "api-supported-versions";
		const string ApiDeprecatedVersions = "api-deprecated-versions";
		const string ValueSeparator = ", ";

		public override HttpResponseMessage CreateResponse( ErrorResponseContext context )
		{
			var response = base.CreateResponse( context );

			VersionedApiExplorer explorer = null;
			var requestContext = context.Request.GetRequestContext();

			// Without a request context or a VersionedApiExplorer, the base response is returned
			// unchanged.
			if( null != requestContext )
			{
				explorer = requestContext.Configuration.Services.GetApiExplorer() as VersionedApiExplorer;
			}

			if( null != explorer )
			{
				// Only GET v{version}/ping descriptions are taken from each version group, so a
				// version without that endpoint is not reported.
				var apiVersions = explorer.ApiDescriptions.SelectMany( x => x.ApiDescriptions
						.Where( y => y.HttpMethod == HttpMethod.Get && y.RelativePath == "v{version}/ping" )
						.Select( z => new { Version = z.ApiVersion, IsDeprecated = z.IsDeprecated } ) );


				var supportedApiVersions = apiVersions.Where( x => !x.IsDeprecated ).Select( y => y.Version ).ToArray();
				var deprecatedApiVersions = apiVersions.Where( x => x.IsDeprecated ).Select( y => y.Version ).ToArray();
				AddApiVersionHeader( response.Headers , ApiSupportedVersions , supportedApiVersions );
				AddApiVersionHeader( response.Headers , ApiDeprecatedVersions , deprecatedApiVersions );
			}

			return response;
		}

		private static void AddApiVersionHeader( HttpHeaders headers , string headerName , ApiVersion[] versions )
		{
			if( null == headers ) throw new System.ArgumentNullException( "headers" );

			if( string.IsNullOrEmpty( headerName ) ) throw new System.ArgumentOutOfRangeException( "headerName" , "Must specify an HTTP header name" );

			if( null == versions || 0 == versions.Length ) return;

			// A header that is already present is left as it is rather than duplicated or
			// overwritten.
			if( headers.Contains( headerName ) ) return;

			// For example, versions 3.0 and 4.0 give the value "3.0, 4.0"; an empty array returned
			// earlier, so no empty header is ever added.
			headers.Add( headerName , string.Join( ValueSeparator , versions.Select( v => v.ToString() ) ) );
		}
	}
}
