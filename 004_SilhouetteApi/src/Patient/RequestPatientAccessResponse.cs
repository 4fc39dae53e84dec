/*
 * Reports whether patient access was granted and whether the request may be retried.
 */
namespace Silhouette.Api.Patient
{
    public class RequestPatientAccessResponse
    {
        public bool Granted { get; set; }
        public bool CanRetry { get; set; }
    }
}
