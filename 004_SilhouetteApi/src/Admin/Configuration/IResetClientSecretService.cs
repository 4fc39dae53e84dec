/*
 * Resets a client's secret by client id, and names two mobile edit groups.
 */
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin.Configuration;

public interface IResetClientSecretService
{
    IOperationResult<string> ResetSecret(string clientId);
}

public enum Mobile2d3dEditGroup
{
    General,
    Connection
}
