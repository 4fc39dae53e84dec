// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): what an
// IErrorResponseProvider is asked to answer.
using System.Net;
using System.Net.Http;

namespace Microsoft.Web.Http.Versioning
{
    public class ErrorResponseContext
    {
        public ErrorResponseContext(HttpRequestMessage request, HttpStatusCode statusCode, string errorCode, string message, string messageDetail)
        {
            Request = request;
            StatusCode = statusCode;
            ErrorCode = errorCode;
            Message = message;
            MessageDetail = messageDetail;
        }

        public HttpRequestMessage Request { get; }

        public HttpStatusCode StatusCode { get; }

        /// <summary>"ApiVersionUnspecified", "UnsupportedApiVersion", ...</summary>
        public string ErrorCode { get; }

        public string Message { get; }

        public string MessageDetail { get; }
    }
}
