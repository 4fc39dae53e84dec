// Stand-in for Microsoft.Owin (package not served): the typed Use/Run helpers on IAppBuilder.
using System;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        /// <summary>Adds middleware of type <typeparamref name="T"/>, built with the next component and <paramref name="args"/>.</summary>
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            return app.Use(typeof(T), args);
        }

        /// <summary>Adds inline middleware; <c>next()</c> runs the rest of the pipeline.</summary>
        public static IAppBuilder Use(this IAppBuilder app, Func<IOwinContext, Func<Task>, Task> handler)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            return app.Use(typeof(InlineMiddleware), handler);
        }

        /// <summary>Ends the pipeline with <paramref name="handler"/>.</summary>
        public static void Run(this IAppBuilder app, Func<IOwinContext, Task> handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            Use(app, (context, next) => handler(context));
        }

        private class InlineMiddleware : OwinMiddleware
        {
            private readonly Func<IOwinContext, Func<Task>, Task> handler;

            public InlineMiddleware(OwinMiddleware next, Func<IOwinContext, Func<Task>, Task> handler)
                : base(next)
            {
                this.handler = handler;
            }

            public override Task Invoke(IOwinContext context)
            {
                return handler(context, () => Next.Invoke(context));
            }
        }
    }
}
