/*
 * Writes one info log line, and calling it makes the runtime load this assembly and its static
 * class.
 */
using Silhouette.Common;
using log4net;
using Silhouette.M2.Api.SignalR;

namespace Silhouette.Api
{
    public static class SilhouetteApi
    {
        public static void EnsureApiLoaded()
        {
            var log = LogManager.GetLogger(typeof(SilhouetteApi));
            log.Info("Silhouette Api Loaded");
        }
    }
}
