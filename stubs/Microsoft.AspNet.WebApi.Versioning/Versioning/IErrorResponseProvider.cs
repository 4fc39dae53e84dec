// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): builds the response for an
// API versioning error.
using System.Net.Http;

namespace Microsoft.Web.Http.Versioning
{
    public interface IErrorResponseProvider
    {
        HttpResponseMessage CreateResponse(ErrorResponseContext context);
    }
}
