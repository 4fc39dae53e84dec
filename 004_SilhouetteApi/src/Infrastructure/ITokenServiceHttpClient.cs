/*
 * HTTP client for the token service: GET or POST to a url, returning a TResult.
 */
using System.Threading.Tasks;

namespace Silhouette.Api.Infrastructure
{
    public interface ITokenServiceHttpClient
    {
        Task<TResult> GetAsync<TResult>(string url);
        Task<TResult> PostAsync<TResult>(string url, object payload);
    }
}
