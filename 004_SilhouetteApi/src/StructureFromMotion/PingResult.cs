/*
 * Carries a ping outcome, where Success is derived and true only while ErrorMessage is null or
 * empty.
 */
namespace Silhouette.Api.StructureFromMotion
{
    public class PingResult
    {
        public bool Success => string.IsNullOrEmpty(ErrorMessage);
        public string Version { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
        public PingErrorType PingErrorType { get; set; }
    }
}
