/*
 * Defines an OWIN middleware type with a log4net logger shared across instances and a constructor
 * that only passes the next middleware in the pipeline to the base.
 */
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin;
using Microsoft.Owin.Logging;

namespace Silhouette.Api.Authorization
{
    public partial class SilhouetteAuthorizationMiddleware : OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SilhouetteAuthorizationMiddleware));

        public SilhouetteAuthorizationMiddleware(OwinMiddleware next) : base(next)
        {
        }
    }
}
