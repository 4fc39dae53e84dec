using System.Net.Http;
using System.Threading.Tasks;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.StructureFromMotion.Helpers
{
    /// <summary>
    /// Turns a surface modelling HTTP response into a task result. identityInfo is optional,
    /// defaults to empty, and identifies the request when one is given.
    /// </summary>
    public interface ITaskResultExtractor
    {
        /// <summary>
        /// Extracts the SM Task result from the HTTP Response returned by the SM API calls
        /// </summary>
        /// <param name="httpResponse">Message from API response</param>
        /// <param name="identityInfo"></param>
        /// <returns></returns>
        Task<SurfaceModellingTaskResult> GetSurfaceModellingTaskResultFromHttpResponse(HttpResponseMessage httpResponse, string identityInfo = "");
    }
}
