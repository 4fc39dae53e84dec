/*
 * Builds an HTTP 200 response whose body is the raw file bytes. A content type and an ETag are
 * added only when the data supplies them. CustomFileData is a read-only holder for the bytes,
 * media type and tag. CustomFileResult turns it into the response when Web API executes the
 * result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Silhouette.Api.Http;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api
{
    public class CustomFileResult : IHttpActionResult
    {
        private readonly CustomFileData data;

        public CustomFileResult(CustomFileData data)
        {
            // Rejecting null here lets ExecuteAsync read the data without further checks.
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // A successful file is sent back with 200 OK.
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(data.Data)
            };

            if (!string.IsNullOrEmpty(data.MediaType))
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(data.MediaType);

            // With an ETag, HeaderFactory supplies the tag header and, if no Cache-Control is set
            // yet, a no-cache one. Without an ETag, neither header is written.
            if (!string.IsNullOrEmpty(data.ETag))
            {
                response.Headers.ETag = HeaderFactory.CreateETagHeader(data.ETag, false);
                if (response.Headers.CacheControl == null)
                    response.Headers.CacheControl = HeaderFactory.CreateNoCacheCacheControlHeader();
            }

            // The response is built synchronously and returned as an already completed task.
            return Task.FromResult(response);
        }
    }

    public class CustomFileData 
    {
        public CustomFileData(string mediaType, byte[] data, string eTag)
        {
            MediaType = mediaType;
            Data = data;
            ETag = eTag;
        }

        public byte[] Data { get; }
        public string ETag { get; }
        public string MediaType { get; }
    }
}
