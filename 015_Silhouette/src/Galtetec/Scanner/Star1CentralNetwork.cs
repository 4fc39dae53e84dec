/*
 * HTTP client for the central server's ping and SDR upload endpoints, both resolved against the
 * central URI given at construction. Ping posts a connect notice and hands back the raw response
 * for the caller to inspect. UploadSdr retries PostSdrToCentral, which serializes the record and
 * posts its bytes with the metadata in headers.
 */
using log4net;
using Silhouette.M2.Models;
using Silhouette.Processing.ScanDataRecord;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Galtetec.Scanner
{
    public class Star1CentralNetwork : IStar1CentralNetwork
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Star1CentralNetwork));
        private const string PingEndPoint = "api/ping";
        private const string SdrEndPoint = "api/sdr";
        private readonly Uri silhouetteCentralUri;

        public Star1CentralNetwork(Uri centralUri)
        {
            this.silhouetteCentralUri = centralUri ?? throw new ArgumentNullException(nameof(centralUri));
        }

        public async Task<HttpResponseMessage> Ping()
        {
            var uri = new Uri(silhouetteCentralUri, PingEndPoint);

            var request = new CameraInfoModel
            {
                IsConnect = true
            };

            using (var httpClient = new HttpClient())
            {
                // The response is returned undisposed and the caller owns it. Its body is already
                // buffered when PostAsJsonAsync completes, so it can still be read after this
                // client is disposed.
                return await httpClient.PostAsJsonAsync(uri, request);
            }
        }

        public async Task<bool> UploadSdr(SDR sdr, Guid patientId, Guid staffId)
        {
            var count = 1;
            while (count <= 5)
            {
                if (await PostSdrToCentral(sdr, patientId, staffId))
                {
                    return true;
                }
                count++;
                // At most five posts are made. After failed attempt n the wait is 1000 + (n+1)*250
                // ms, so the waits are 1500, 1750, 2000, 2250 and 2500 ms; the last wait happens
                // even though no sixth attempt follows. Thread.Sleep blocks the calling thread,
                // and an exception thrown by a post ends the retries at once.
                var sleepTime = 1000 + count * 250;
                Log.Warn($"Failed to upload the SDR.  Waiting {sleepTime}ms before retrying.  Upload attempt: {count} of {5}");
                Thread.Sleep(sleepTime);
            }
            return false;
        }

        private async Task<bool> PostSdrToCentral(IScanDataRecord sdr, Guid patientId, Guid staffId)
        {
            byte[] sdrData = null;
            using (var ms = new MemoryStream())
            {
                sdr.ToStream(ms);
                sdrData = ms.ToArray();
            }

            var uri = new Uri(silhouetteCentralUri, SdrEndPoint);

            using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                request.Headers.Add("ImageType", "sdr");
                // Fixed format with '/' separators, written with the invariant culture so the
                // separators are literal.
                request.Headers.Add("CreationDate", sdr.CreationDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                request.Headers.Add("FileName", sdr.Id.ToString());
                request.Headers.Add("StaffUserId", staffId.ToString());
                request.Headers.Add("PatientId", patientId.ToString());
                var memStream = new MemoryStream(sdrData);
                request.Content = new StreamContent(memStream);

                using (var httpClient = new HttpClient())
                using (var response = await httpClient.SendAsync(request))
                {
                    // Only 200 counts as success. Any other status, such as 201 or 204, is logged
                    // and treated as a failure, so UploadSdr retries.
                    var success = HttpStatusCode.OK == response.StatusCode;

                    if (!success)
                    {
                        Log.Warn($"Unable to post the SDR to '{uri}'  HTTP status code: {response.StatusCode}");
                    }

                    return success;
                }
            }
        }
    }
}
