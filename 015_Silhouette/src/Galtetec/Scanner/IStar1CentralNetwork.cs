using System;
using System.Net.Http;
using System.Threading.Tasks;
using Silhouette.Processing.ScanDataRecord;

namespace Galtetec.Scanner
{
    public interface IStar1CentralNetwork
    {
        /// <summary>
        /// Ping returns the raw HTTP response, while UploadSdr reduces its outcome to a bool.
        /// </summary>
        Task<HttpResponseMessage> Ping();

        Task<bool> UploadSdr(SDR sdr, Guid patientId, Guid staffId);
    }
}
