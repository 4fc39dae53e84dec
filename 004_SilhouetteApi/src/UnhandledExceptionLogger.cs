/*
 * Web API exception logger that drops cancellations and logs two connection-related HttpException
 * codes at debug level. Every other unhandled exception is logged as an error together with the
 * exception.
 */
using System;
using System.Web;
using System.Web.Http.ExceptionHandling;
using log4net;

namespace Silhouette.Api
{
    public class UnhandledExceptionLogger : ExceptionLogger
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnhandledExceptionLogger));

        public override void Log(ExceptionLoggerContext context)
        {
            if (context.Exception is System.OperationCanceledException)
            {
                return;
            }

            // Only an AggregateException whose direct inner exception is an HttpException with one
            // of these two codes is downgraded to debug, and the code is written in hexadecimal.
            if (context.Exception is System.AggregateException && context.Exception.InnerException is HttpException httpException &&
                httpException.ErrorCode is (-2147023901 or -2147024832))//ERROR_CONNECTION_INVALID or WSAECONNRESET
            {
                //https://stackoverflow.com/questions/35395327/1236-world-wide-web-connection-has-been-closed
                Logger.DebugFormat("Error {0:X}: {1}", httpException.ErrorCode, httpException.Message);
                return;
            }
            Logger.Error("Unhandled webapi exception", context.Exception);
        }
    }
}
