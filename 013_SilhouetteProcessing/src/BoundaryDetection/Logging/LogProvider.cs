using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Silhouette.Processing.BoundaryDetection.Logging
{
    /// <summary>
    /// Hands out loggers named after the calling class; the messages go to log4net.
    /// </summary>
    public static class LogProvider
    {
        public static ILog For<T>()
        {
            return GetLogger(typeof(T));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger()
        {
            // Called from a static field initialiser, so the caller's frame is the class's
            // static constructor.
            var frame = new StackFrame(1, false);
            return GetLogger(frame.GetMethod().DeclaringType);
        }

        public static ILog GetLogger(Type type)
        {
            return new Log4NetLogger(log4net.LogManager.GetLogger(type));
        }
    }
}
