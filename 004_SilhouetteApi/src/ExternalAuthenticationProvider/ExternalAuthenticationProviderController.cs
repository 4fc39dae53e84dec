/*
 * Serves GET v4.0/externalauthenticationprovider, returning the provider service's list through
 * the shared operation-result mapping.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;

namespace Silhouette.Api.ExternalAuthenticationProvider
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/externalauthenticationprovider")]
    public class ExternalAuthenticationProviderController : GaltetecApiController
    {
        private readonly IExternalAuthenticationProviderService externalAuthenticationProviderService;

        public ExternalAuthenticationProviderController(IExternalAuthenticationProviderService externalAuthenticationProviderService)
        {
            this.externalAuthenticationProviderService = externalAuthenticationProviderService
                                                         ?? throw new ArgumentNullException(nameof(externalAuthenticationProviderService));
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(ExternalAuthenticationProviderDto[]))]
        public IHttpActionResult Get()
        {
            // ResponseType documents an array of provider DTOs for the API description, while the
            // action returns whatever result GenerateActionResult builds from the service's
            // outcome.
            return GenerateActionResult(externalAuthenticationProviderService.Get());
        }
    }
}
