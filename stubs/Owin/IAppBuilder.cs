// Stand-in for the Owin package (not served): the OWIN 1.0 application builder interface that
// Startup.Configuration, the middleware extensions and the SignalR server stand-in build on.
using System;
using System.Collections.Generic;

namespace Owin
{
    /// <summary>
    /// Builds an OWIN pipeline. Middleware is added in order with <see cref="Use"/>; <see cref="Build"/>
    /// turns it into an application delegate <c>Func&lt;IDictionary&lt;string, object&gt;, Task&gt;</c>
    /// over the OWIN environment dictionary (owin.RequestPath, owin.RequestMethod, owin.ResponseBody, ...).
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>Properties shared by the builder and the host (host.Addresses, host.OnAppDisposing, ...).</summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>
        /// Adds a middleware: a Type whose constructor takes the next component (then <paramref name="args"/>),
        /// or a delegate taking the next application delegate (then <paramref name="args"/>) and returning one.
        /// </summary>
        IAppBuilder Use(object middleware, params object[] args);

        /// <summary>Builds the pipeline added so far into a delegate of the given type.</summary>
        object Build(Type returnType);

        /// <summary>A new, empty builder sharing these properties (for branches).</summary>
        IAppBuilder New();
    }
}
