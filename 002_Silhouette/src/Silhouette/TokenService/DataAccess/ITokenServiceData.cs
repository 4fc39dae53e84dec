/*
 * Contract for replacing a client's stored secret with a new value.
 */
namespace Silhouette.TokenService.DataAccess
{
    public interface ITokenServiceData
    {
        void ResetClientSecret(string clientId, string newSecret);
    }
}
