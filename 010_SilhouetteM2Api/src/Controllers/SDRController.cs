/*
 * Receives an SDR upload whose metadata travels in request headers and whose body is the raw
 * content. The headers are parsed into an SdrDto and checked for a duplicate. The body is then
 * buffered, its length is checked against Content-Length, and the service saves it. Service
 * outcomes map to HTTP results: success 200 with the saved view model, duplicate 409, not found
 * 404, failure 400, exception 500. Any exception thrown on the way is logged and answered with 400
 * "SDR upload error".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using log4net;
using Microsoft.Web.Http;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.Services;
using Silhouette.M2.Api.SignalR;

namespace Silhouette.M2.Api.Controllers
{
    [RoutePrefix("sdr")]
    [AllowAnonymous]
    [ApiVersionNeutral]
    public class SDRController : ApiController
    {
        public SDRController(ISdrService sdrService)
        {
            this.sdrService = sdrService ?? throw new ArgumentNullException(nameof(sdrService));
        }

        private readonly ISdrService sdrService;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SDRController));

        [HttpPost]
        [Route("")]
        public async Task<IHttpActionResult> Post()
        {
            try
            {
                // Keys are lowercased so lookups such as "filename" match whatever casing the
                // client sent. Only the first value of a repeated header is kept.
                var headers = Request.Headers.ToDictionary(pair => pair.Key.ToLowerInvariant(), pair => pair.Value.FirstOrDefault());
                var sdrResult = sdrService.GetSdr(headers);
                
                if (!sdrResult.Success)
                {
                    LogErrors("Unable to parse headers", sdrResult);
                    return BadRequest("SDR upload error");
                }

                // A duplicate returns 200 with no body and never reads the content, so a resent
                // image is reported as accepted.
                if (sdrService.IsImageDuplicate(headers))
                {
                    var imageId = headers.ContainsKey("filename")
                        ? headers["filename"]
                        : "Unknown";
                    Log.Info("SDR already received. Id: '" + imageId + "'");
                    return Ok();
                }

                byte[] contentByteArray;
                // The whole body is held in memory, so memory use grows with the upload size.
                using (var inputStream = await Request.Content.ReadAsStreamAsync())
                using (var outputStream = new MemoryStream())
                {
                    await inputStream.CopyToAsync(outputStream);
                    contentByteArray = outputStream.ToArray();
                }

                // Without a Content-Length header this check is skipped. Example: a header of 1000
                // with 998 bytes read logs the mismatch and returns 400.
                if (Request.Content.Headers.ContentLength.HasValue)
                {
                    if (contentByteArray.Length != Request.Content.Headers.ContentLength.Value)
                    {
                        Log.Error(string.Format("Unable to save SDR. Expected {0}, but received {1}", Request.Content.Headers.ContentLength.Value, contentByteArray.Length));
                        return BadRequest("SDR upload error");
                    }
                }

                var result = await sdrService.Create(sdrResult.Result, contentByteArray);
                switch (result.Status)
                {
                    case OperationStatus.Success:

                        return Ok(result.Result);

                    case OperationStatus.Duplicate:

                        // A Duplicate carrying a result returns it with the 409; otherwise the 409
                        // is bare.
                        if (result.Result != null)
                        {
                            return Content(HttpStatusCode.Conflict, result.Result);
                        }

                        return Conflict();

                    case OperationStatus.NotFound:
                        return NotFound();

                    case OperationStatus.Failure:
                        return BadRequest(string.IsNullOrEmpty(result.Message) ? "SDR upload error" : result.Message);

                    case OperationStatus.Exception:
                        return InternalServerError();

                    default:
                        // This exception is thrown inside the try, so the general catch below
                        // turns an unknown status into a 400.
                        throw new ArgumentOutOfRangeException("Status", result.Status, string.Empty);
                }
            }
            catch (HttpException ex)
            {
                // For an HttpException only the message is logged, without the stack trace.
                Log.ErrorFormat("Unable to save SDR: '{0}'", ex.Message);
                return BadRequest("SDR upload error");
            }
            catch (Exception ex)
            {
                Log.Error("File upload error", ex);
                return BadRequest("SDR upload error");
            }
        }

        /// <summary>
        /// Builds one error line such as "Unable to parse headers (first,second)" from the result's
        /// error messages. It does nothing when error logging is disabled.
        /// </summary>
        private static void LogErrors(string message, IOperationResult result)
        {
            if (!Log.IsErrorEnabled) return;

            var sb = new System.Text.StringBuilder();
            sb.Append(message);

            if (result.Errors != null && result.Errors.Any())
            {
                sb.Append(" (");
                foreach (var operationError in result.Errors)
                {
                    sb.Append(operationError.Message);
                    sb.Append(",");
                }

                // Removes the trailing comma. Any() has already ensured the loop appended at least
                // one entry.
                sb.Length -= 1;
                sb.Append(")");
            }

            Log.Error(sb.ToString());
        }
    }
}
