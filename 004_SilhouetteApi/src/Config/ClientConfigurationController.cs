using System.Threading.Tasks;
using System.Web.Http;

using Microsoft.Web.Http;

using Silhouette.Api.ClientConfiguration;

namespace Silhouette.Api.Config
{
	/// <summary>
	/// The Client Configuration controller is used to expose pieces of configuration related to the application
	/// This is done so that this configuration is available to support the configuration of the new login process.
	/// </summary>
	[ApiVersionNeutral]
	[AllowAnonymous]
	[RoutePrefix("clientconfiguration")]
	public class ClientConfigurationController : GaltetecApiController
	{
		private readonly IApplicationSettings applicationSettings;

		public ClientConfigurationController(IApplicationSettings applicationSettings)
		{
			this.applicationSettings = applicationSettings ?? throw new System.ArgumentNullException(nameof(applicationSettings));
		}

		/// <summary>
		/// The Client Configuration endpoint is an approved endpoint that is not versioned and
		/// does not require authentication. It is not considered part of settings.
		/// </summary>
		[HttpGet]
		[Route("")]
		public async Task<IHttpActionResult> Get()
		{
			var authority = await this.applicationSettings.GetOpenIdConnectAuthorityAsync();
			// Anonymous callers get the OpenID Connect authority and the API versions here before
			// they sign in. Supported versions should follow the ApiVersion attributes on the
			// controllers.
			return Ok(new ClientConfigurationDto()
			{
				OpenIdConnectAuthority = authority,
				ApiSupportedVersions = new[] { "4.0" },
				ApiDeprecatedVersions = new string[] { },
			});
		}
	}
}
