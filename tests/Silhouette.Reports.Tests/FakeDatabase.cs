using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Silhouette.DataAccess.Domain;

// The domain classes reach the database through the static Database.Instance, so tests that set it run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Silhouette.Reports.Tests
{
    /// <summary>
    /// An interface implemented by a handler: each call goes to the handler with the method and its arguments.
    /// </summary>
    internal sealed class Fake<T> : RealProxy where T : class
    {
        private readonly Func<MethodInfo, object[], object> handler;

        private Fake(Func<MethodInfo, object[], object> handler)
            : base(typeof(T))
        {
            this.handler = handler;
        }

        public static T Create(Func<MethodInfo, object[], object> handler) => (T)new Fake<T>(handler).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            var result = handler(method, call.Args);
            if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
            {
                result = Activator.CreateInstance(method.ReturnType);
            }

            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// The database the domain classes read through Database.Instance, held in memory: each store answers the calls
    /// the test registers for it (by store and method name); any other call fails naming itself.
    /// </summary>
    internal sealed class FakeDatabase : IDisposable
    {
        private readonly Dictionary<string, Func<object[], object>> calls = new Dictionary<string, Func<object[], object>>();
        private readonly Database.DatabaseInstance previous;

        public FakeDatabase()
        {
            var dataAccess = Fake<IDataAccess>.Create((method, args) =>
            {
                if (method.Name.StartsWith("get_") && method.ReturnType.IsInterface)
                {
                    var store = method.Name.Substring(4);
                    return typeof(Fake<>).MakeGenericType(method.ReturnType).GetMethod("Create").Invoke(null, new object[] { new Func<MethodInfo, object[], object>((m, a) => Answer(store + "." + m.Name, a)) });
                }

                return Answer(method.Name, args);
            });
            var database = new Database(dataAccess);
            previous = Database.DatabaseInstanceRetriever;
            Database.DatabaseInstanceRetriever = () => database;
        }

        /// <summary>Answers calls to "Store.method" (any overload).</summary>
        public FakeDatabase On(string call, Func<object[], object> answer)
        {
            calls[call] = answer;
            return this;
        }

        private object Answer(string call, object[] args)
        {
            if (calls.TryGetValue(call, out var answer))
            {
                return answer(args);
            }

            throw new NotSupportedException("The test database has no answer for " + call);
        }

        public void Dispose()
        {
            Database.DatabaseInstanceRetriever = previous;
        }
    }
}
