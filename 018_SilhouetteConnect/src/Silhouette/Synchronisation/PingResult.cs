/*
 * Lists ping outcomes, from user cancellation and success to specific connection failures, each
 * with a fixed numeric value.
 */
namespace Silhouette.Synchronisation;

public enum PingResult
{
    UserCanceled = 0,
    Unsuccessful = 1,
    Succeeded = 2,
    UnableToEstablishConnection = 3,
    UnableToConnectCheckURL = 4,
    ConnectionEstablishedNoValidResponse = 5,
    ProxyServerUncontactable = 6,
    UnableToSetUpSecureConnection = 7,
    UnknownError = 8
}
