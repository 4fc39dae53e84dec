namespace Silhouette.Connect.Authentication
{
    using System;
    using System.Net;

    /// <summary>
    /// Thrown when a call to the server's HTTP API returns an unsuccessful status.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
