// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the name clients address a hub by.
using System;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            if (string.IsNullOrEmpty(hubName))
            {
                throw new ArgumentNullException(nameof(hubName));
            }

            HubName = hubName;
        }

        public string HubName { get; }
    }
}
