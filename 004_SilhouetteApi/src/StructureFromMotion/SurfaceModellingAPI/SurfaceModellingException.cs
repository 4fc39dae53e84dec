using System;
using System.Net;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.StructureFromMotion.SurfaceModellingAPI
{
    /// <summary>
    /// Reports a failed surface modelling request with its HTTP status and task result. For prefix
    /// P and status 404, the message reads "P HttpResponse: 404. SurfaceModellingTaskResult: "
    /// followed by the result's text. The result is also kept as a property.
    /// </summary>
    public class SurfaceModellingException : Exception
    {
        public SurfaceModellingException(HttpStatusCode status, SurfaceModellingTaskResult surfaceModellingTaskResult,
            string prefix) : base($"{prefix} HttpResponse: {(int)status}. SurfaceModellingTaskResult: {surfaceModellingTaskResult}.")
        {
            this.SurfaceModellingTaskResult = surfaceModellingTaskResult;
        }

        public SurfaceModellingTaskResult SurfaceModellingTaskResult { get; }
    }
}
