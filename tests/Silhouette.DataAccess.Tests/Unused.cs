using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Silhouette.DataAccess.Tests
{
    /// <summary>
    /// A dependency the code under test holds but these cases never call: every call returns the
    /// default value.
    /// </summary>
    internal sealed class Unused<T> : RealProxy
    {
        private Unused() : base(typeof(T)) { }

        public static T Create() => (T)new Unused<T>().GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object value = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
