/*
 * Web API action result that also carries a ResultHeaders collection.
 */
using System.Web.Http;

namespace Silhouette.Api.Http
{
    public interface IHttpActionResultWithHeaders : IHttpActionResult
    {
        ResultHeaders Headers { get; }
    }
}
