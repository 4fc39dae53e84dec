// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): a hub's name and type.
using System;
using System.Reflection;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubDescriptor
    {
        public string Name { get; set; }

        public Type HubType { get; set; }

        internal static HubDescriptor For(Type hubType)
        {
            var attribute = hubType.GetCustomAttribute<HubNameAttribute>();
            return new HubDescriptor { Name = attribute?.HubName ?? hubType.Name, HubType = hubType };
        }
    }
}
