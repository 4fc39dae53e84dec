using System.Diagnostics;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using log4net;

namespace Silhouette.Api.Infrastructure
{
    /// <summary>
    /// Logs how long the action took, with the request's method and address.
    /// </summary>
    public class TimedRequestActionFilterAttribute : ActionFilterAttribute
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TimedRequestActionFilterAttribute));
        private const string StopwatchKey = nameof(TimedRequestActionFilterAttribute);

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            actionContext.Request.Properties[StopwatchKey] = Stopwatch.StartNew();
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Request.Properties.TryGetValue(StopwatchKey, out object value) && value is Stopwatch stopwatch)
            {
                stopwatch.Stop();
                Log.InfoFormat("{0} {1} took {2} ms", actionExecutedContext.Request.Method, actionExecutedContext.Request.RequestUri, stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
