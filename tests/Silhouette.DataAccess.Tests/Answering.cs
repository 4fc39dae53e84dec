using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Silhouette.DataAccess.Tests
{
    /// <summary>
    /// A dependency whose named methods (property getters as get_Name) give the values of the
    /// answers; every other call returns the default value.
    /// </summary>
    internal sealed class Answering<T> : RealProxy
    {
        private readonly IReadOnlyDictionary<string, Func<object[], object>> answers;

        private Answering(IReadOnlyDictionary<string, Func<object[], object>> answers) : base(typeof(T))
        {
            this.answers = answers;
        }

        public static T Create(IReadOnlyDictionary<string, Func<object[], object>> answers) => (T)new Answering<T>(answers).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object value = answers.TryGetValue(call.MethodName, out var answer)
                ? answer(call.Args)
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
