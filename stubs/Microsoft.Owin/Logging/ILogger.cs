// Stand-in for Microsoft.Owin (package not served): the Microsoft.Owin.Logging namespace that
// SilhouetteAuthorizationMiddleware imports; only the logger contract is given.
using System;
using System.Diagnostics;

namespace Microsoft.Owin.Logging
{
    public interface ILogger
    {
        bool WriteCore(TraceEventType eventType, int eventId, object state, Exception exception, Func<object, Exception, string> formatter);
    }
}
