/*
 * Unauthenticated GET endpoint that answers 200 OK with no body, so a caller can check that the
 * API is reachable.
 */
using System.Web.Http;
using Microsoft.Web.Http;

namespace Silhouette.Api
{
    [ApiVersion( "4.0")]
    [AllowAnonymous]
    [RoutePrefix("v{version:apiVersion}/ping" )]
    public class PingController : ApiController
    {
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            return Ok();
        }
    }
}
