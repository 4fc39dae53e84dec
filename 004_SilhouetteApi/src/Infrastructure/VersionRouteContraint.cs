/*
 * Acts as a route constraint that checks the version segment of the URI against a fixed list of
 * version strings. Instead of returning false, a missing or unlisted version ends the request with
 * a 400 response that carries a reason phrase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace Silhouette.Api.Infrastructure
{
	public class VersionRouteContraint : IHttpRouteConstraint
	{
		private readonly string[] supportedVersions;

		public VersionRouteContraint( string[] supportedVersions )
		{
			this.supportedVersions = supportedVersions;
		}

		public bool Match( HttpRequestMessage request , IHttpRoute route , string parameterName , IDictionary<string, object> values , HttpRouteDirection routeDirection )
		{
			// With no parameter name there is nothing to check, so the route simply does not
			// match.
			if( string.IsNullOrEmpty( parameterName ) ) return false;

			object version;

			if( !values.TryGetValue( parameterName , out version ) )
			{
				// The version was not specified in the URI.
				var httpResponse = new HttpResponseMessage( HttpStatusCode.BadRequest )
				{
					Content = new StringContent( "An API version is required, but was not specified" ),
					ReasonPhrase = "ApiVersionUnspecified"
				};

				throw new HttpResponseException( httpResponse );
			}

			// Matching is exact and by string, so with "4.0" listed, "4.0" passes but "4" gets the
			// 400.
			if( !supportedVersions.Contains( version.ToString() ) )
			{
				// The version specified in the URI is not in the collection of supported versions.
				var httpResponse = new HttpResponseMessage( HttpStatusCode.BadRequest )
				{
					Content = new StringContent( $"An API version was specified (V{version}), but it is invalid" ),
					ReasonPhrase = "InvalidAPIVersion"
				};

				throw new HttpResponseException( httpResponse );
			}

			return true;
		}
	}
}
