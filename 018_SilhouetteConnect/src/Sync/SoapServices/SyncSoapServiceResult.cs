using Silhouette.Synchronisation.DataTypes;

namespace Silhouette.Connect.Sync.SoapServices
{
    /// <summary>
    /// Represents the result of the soap service communication, including the overall result,
    /// and the SoapMessage result that was retrieved from the remote host.
    /// </summary>
    public sealed class SyncSoapServiceResult
    {
        /// <summary>
        /// Pairs the step outcome with the raw reply so callers can read the server's details even
        /// on failure.
        /// </summary>
        public SyncSoapServiceResult(SyncStepResult result, InnerReply responseMessage)
        {
            Result = result;
            ResponseMessage = responseMessage;
        }

        public SyncStepResult Result { get; }

        public InnerReply ResponseMessage { get; }
    }
}
