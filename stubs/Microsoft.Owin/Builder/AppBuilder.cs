// Stand-in for Microsoft.Owin (package not served): the app builder the host gives to
// Startup.Configuration. It composes the middleware, last added first, over an end that answers 404.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Builder
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<object, object[]>> middleware = new List<Tuple<object, object[]>>();

        /// <summary>
        /// Unlike Microsoft.Owin, this builder puts no builder.* entries, such as
        /// builder.DefaultApp, into Properties.
        /// </summary>
        public AppBuilder()
            : this(new Dictionary<string, object>(StringComparer.Ordinal))
        {
        }

        private AppBuilder(IDictionary<string, object> properties)
        {
            Properties = properties;
        }

        public IDictionary<string, object> Properties { get; }

        public IAppBuilder Use(object middleware, params object[] args)
        {
            if (middleware == null) throw new ArgumentNullException(nameof(middleware));
            this.middleware.Add(Tuple.Create(middleware, args ?? new object[0]));
            return this;
        }

        public IAppBuilder New()
        {
            return new AppBuilder(Properties);
        }

        public object Build(Type returnType)
        {
            // Unlike Microsoft.Owin, which converts between signatures, this stub builds only the
            // OWIN application delegate.
            if (returnType != typeof(AppFunc) && returnType != typeof(object))
            {
                throw new NotSupportedException("Only " + typeof(AppFunc) + " can be built.");
            }
            AppFunc app = NotFound;
            for (var i = middleware.Count - 1; i >= 0; i--)
            {
                app = Instantiate(middleware[i].Item1, middleware[i].Item2, app);
            }
            return app;
        }

        private static Task NotFound(IDictionary<string, object> environment)
        {
            environment["owin.ResponseStatusCode"] = 404;
            return Task.FromResult(0);
        }

        private static AppFunc Instantiate(object middleware, object[] args, AppFunc next)
        {
            if (middleware is Delegate factory)
            {
                var parameters = factory.GetType().GetMethod("Invoke").GetParameters();
                if (parameters.Length == args.Length + 1 && TryConvertNext(next, parameters[0].ParameterType, out var first))
                {
                    return ToAppFunc(Invoke(() => factory.DynamicInvoke(new[] { first }.Concat(args).ToArray())));
                }
            }
            else if (middleware is Type type)
            {
                foreach (var constructor in type.GetConstructors())
                {
                    var parameters = constructor.GetParameters();
                    if (parameters.Length != args.Length + 1 || !TryConvertNext(next, parameters[0].ParameterType, out var first)) continue;
                    if (!args.Select((arg, index) => arg == null || parameters[index + 1].ParameterType.IsInstanceOfType(arg)).All(fits)) continue;
                    return ToAppFunc(Invoke(() => constructor.Invoke(new[] { first }.Concat(args).ToArray())));
                }
            }
            throw new NotSupportedException("The middleware " + middleware + " has no form this builder can use.");

            bool fits(bool value) => value;
        }

        private static object Invoke(Func<object> create)
        {
            try
            {
                return create();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        private static bool TryConvertNext(AppFunc next, Type parameterType, out object converted)
        {
            if (parameterType.IsAssignableFrom(typeof(AppFunc)))
            {
                converted = next;
                return true;
            }
            if (parameterType == typeof(OwinMiddleware))
            {
                converted = new AppFuncMiddleware(next);
                return true;
            }
            converted = null;
            return false;
        }

        private static AppFunc ToAppFunc(object component)
        {
            switch (component)
            {
                case AppFunc app:
                    return app;
                case OwinMiddleware owinMiddleware:
                    return environment => owinMiddleware.Invoke(new OwinContext(environment));
            }
            var invoke = component?.GetType().GetMethod("Invoke", new[] { typeof(IDictionary<string, object>) });
            if (invoke != null && typeof(Task).IsAssignableFrom(invoke.ReturnType))
            {
                return (AppFunc)Delegate.CreateDelegate(typeof(AppFunc), component, invoke);
            }
            throw new NotSupportedException("The middleware " + component + " has no Invoke method this builder can call.");
        }

        /// <summary>Hands an OwinMiddleware's Next call on to the next application delegate.</summary>
        private class AppFuncMiddleware : OwinMiddleware
        {
            private readonly AppFunc next;

            public AppFuncMiddleware(AppFunc next)
                : base(null)
            {
                this.next = next;
            }

            public override Task Invoke(IOwinContext context)
            {
                return next(context.Environment);
            }
        }
    }
}
