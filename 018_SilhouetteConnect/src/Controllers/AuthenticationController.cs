using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Silhouette.Connect.Infrastructure.Authentication;

namespace Silhouette.Connect.Controllers
{
    /// <summary>
    /// GET authentication/login, through the "OutsideApi" route, gives a browser on this computer the cookie that
    /// SilhouetteIdentityAuthHandler accepts, so its calls to the API act as the user signed in to the program,
    /// and sends it on to the web application.
    /// </summary>
    public class AuthenticationController : ApiController
    {
        [HttpGet]
        public HttpResponseMessage Login()
        {
            if (!Request.IsLocal())
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            var response = Request.CreateResponse(HttpStatusCode.Redirect);
            response.Headers.Location = new Uri(M2ConnectionConstants.SilhouetteWebUrl + "/");
            response.Headers.AddCookies(new[]
            {
                new CookieHeaderValue(SilhouetteIdentityAuthHandler.SilhouetteConnectTokenCookieName, SilhouetteIdentityAuthHandler.SilhouetteConnectRequestToken)
                {
                    Path = "/",
                    HttpOnly = true,
                },
            });
            return response;
        }
    }
}
