using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.StructureFromMotion.Helpers
{
    /// <summary>
    /// Reads the task result of a failed surface modelling call: the result code the service puts
    /// in the response body, or else the one its HTTP status stands for.
    /// </summary>
    public class TaskResultExtractor : ITaskResultExtractor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TaskResultExtractor));

        /// <summary>
        /// identityInfo only prefixes the log line; it never changes the result.
        /// </summary>
        public async Task<SurfaceModellingTaskResult> GetSurfaceModellingTaskResultFromHttpResponse(HttpResponseMessage httpResponse, string identityInfo = "")
        {
            if (httpResponse == null)
            {
                throw new ArgumentNullException(nameof(httpResponse));
            }

            // A response without content reads as an empty body, which parses as no number and
            // falls through to the status mapping.
            var body = httpResponse.Content == null ? string.Empty : await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            SurfaceModellingTaskResult result;
            // A numeric body wins over the HTTP status, but only when it names a value the enum
            // defines; other numbers and non-numeric text fall back to the status.
            if (int.TryParse(body?.Trim(), out var code) && Enum.IsDefined(typeof(SurfaceModellingTaskResult), code))
            {
                result = (SurfaceModellingTaskResult)code;
            }
            else
            {
                switch (httpResponse.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        result = SurfaceModellingTaskResult.BadRequest;
                        break;
                    case HttpStatusCode.NotFound:
                        result = SurfaceModellingTaskResult.NotFound;
                        break;
                    case HttpStatusCode.NotAcceptable:
                        result = SurfaceModellingTaskResult.NotAcceptable;
                        break;
                    case (HttpStatusCode)422:
                        result = SurfaceModellingTaskResult.InvalidPayload;
                        break;
                    // Any other status, including 500 or a success code, gives Unknown.
                    default:
                        result = SurfaceModellingTaskResult.Unknown;
                        break;
                }
            }

            Log.Warn($"{identityInfo} Surface modelling call answered {(int)httpResponse.StatusCode}: {result}.");
            return result;
        }
    }
}
