// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the connections of one resolver, the hubs
// found in the loaded assemblies, sending hub calls to clients and raising the hubs' connection events.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public class ConnectionManager : IConnectionManager
    {
        private static readonly ConditionalWeakTable<IDependencyResolver, ConnectionManager> Managers = new ConditionalWeakTable<IDependencyResolver, ConnectionManager>();
        private readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();
        private readonly ConcurrentDictionary<string, HubDescriptor> hubs = new ConcurrentDictionary<string, HubDescriptor>(StringComparer.OrdinalIgnoreCase);
        private readonly IDependencyResolver resolver;
        private Timer disconnectTimer;

        internal ConnectionManager(IDependencyResolver resolver)
        {
            this.resolver = resolver;
        }

        /// <summary>Seconds a connection with no open request is kept before OnDisconnected(false).</summary>
        internal TimeSpan DisconnectTimeout { get; } = TimeSpan.FromSeconds(30);

        internal static ConnectionManager For(IDependencyResolver resolver)
        {
            return Managers.GetValue(resolver, r => new ConnectionManager(r));
        }

        public IHubContext GetHubContext<T>() where T : IHub
        {
            var descriptor = HubDescriptor.For(typeof(T));
            hubs.TryAdd(descriptor.Name, descriptor);
            return new HubContext(this, descriptor.Name);
        }

        public IHubContext GetHubContext(string hubName)
        {
            return new HubContext(this, FindHub(hubName)?.Name ?? hubName);
        }

        internal JsonSerializer Serializer => resolver.GetService(typeof(JsonSerializer)) as JsonSerializer ?? new JsonSerializer();

        internal HubDescriptor FindHub(string hubName)
        {
            if (string.IsNullOrEmpty(hubName))
            {
                return null;
            }

            if (!hubs.TryGetValue(hubName, out var descriptor))
            {
                foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes))
                {
                    if (typeof(IHub).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && type.IsPublic)
                    {
                        var found = HubDescriptor.For(type);
                        hubs.TryAdd(found.Name, found);
                    }
                }

                hubs.TryGetValue(hubName, out descriptor);
            }

            return descriptor;
        }

        internal Connection GetConnection(string connectionId)
        {
            return connectionId != null && connections.TryGetValue(connectionId, out var connection) ? connection : null;
        }

        internal Connection AddConnection(string connectionId, IList<HubDescriptor> connectionHubs)
        {
            var connection = connections.GetOrAdd(connectionId, id => new Connection(id, connectionHubs));
            if (disconnectTimer == null)
            {
                var timer = new Timer(_ => DisconnectIdleConnections(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
                if (Interlocked.CompareExchange(ref disconnectTimer, timer, null) != null)
                {
                    timer.Dispose();
                }
            }

            return connection;
        }

        /// <summary>Sends a client method call of a hub to every connection the filter picks.</summary>
        internal Task Send(string hubName, Func<Connection, bool> filter, string method, object[] args)
        {
            var writer = new System.IO.StringWriter();
            Serializer.Serialize(writer, new ClientHubInvocation { H = hubName, M = method, A = args ?? new object[0] });
            var message = writer.ToString();
            foreach (var connection in connections.Values.Where(c => !c.IsDisconnected && filter(c)))
            {
                connection.Enqueue(message);
            }

            return Task.FromResult(0);
        }

        internal Task RaiseConnected(Connection connection, bool reconnected)
        {
            return Task.WhenAll(connection.Hubs.Select(descriptor => RunHubEvent(connection, descriptor, hub => reconnected ? hub.OnReconnected() : hub.OnConnected())));
        }

        internal async Task Disconnect(Connection connection, bool stopCalled)
        {
            if (!connection.MarkDisconnected())
            {
                return;
            }

            connections.TryRemove(connection.ConnectionId, out _);
            foreach (var descriptor in connection.Hubs)
            {
                await RunHubEvent(connection, descriptor, hub => hub.OnDisconnected(stopCalled)).ConfigureAwait(false);
            }
        }

        /// <summary>Invokes a hub method for a client; returns the method's result (null for none).</summary>
        internal async Task<object> Invoke(Connection connection, ServerRequest request, HubDescriptor descriptor, string methodName, JArray args)
        {
            var argumentCount = args?.Count ?? 0;
            // Methods are matched only by their C# name and parameter count, so a
            // HubMethodNameAttribute on a method is ignored here, unlike in SignalR.
            var method = descriptor.HubType
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object) && !m.IsSpecialName)
                .FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == argumentCount);
            if (method == null)
            {
                throw new InvalidOperationException($"'{methodName}' method could not be resolved. Potential candidates are none with {argumentCount} argument(s).");
            }

            var serializer = Serializer;
            var parameters = method.GetParameters();
            var values = new object[argumentCount];
            for (var i = 0; i < argumentCount; i++)
            {
                values[i] = args[i].Type == JTokenType.Null ? null : args[i].ToObject(parameters[i].ParameterType, serializer);
            }

            var hub = CreateHub(descriptor, connection.ConnectionId, request);
            try
            {
                var result = method.Invoke(hub, values);
                if (result is Task task)
                {
                    await task.ConfigureAwait(false);
                    var resultProperty = task.GetType().GetProperty("Result");
                    return method.ReturnType.IsGenericType ? resultProperty?.GetValue(task) : null;
                }

                return result;
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
            finally
            {
                hub.Dispose();
            }
        }

        private async Task RunHubEvent(Connection connection, HubDescriptor descriptor, Func<IHub, Task> hubEvent)
        {
            try
            {
                var hub = CreateHub(descriptor, connection.ConnectionId, connection.Request);
                try
                {
                    await hubEvent(hub).ConfigureAwait(false);
                }
                finally
                {
                    hub.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("SignalR: connection event of hub '{0}' failed: {1}", descriptor.Name, ex);
            }
        }

        private IHub CreateHub(HubDescriptor descriptor, string connectionId, ServerRequest request)
        {
            var activator = resolver.GetService(typeof(IHubActivator)) as IHubActivator ?? new DefaultHubActivator(resolver);
            var hub = activator.Create(descriptor) ?? throw new InvalidOperationException($"Hub '{descriptor.Name}' could not be created.");
            hub.Context = new HubCallerContext(request, connectionId);
            hub.Clients = new HubConnectionContext(this, descriptor.Name, connectionId);
            hub.Groups = new GroupManager(this, descriptor.Name);
            return hub;
        }

        private void DisconnectIdleConnections()
        {
            // The timeout is fixed here. SignalR reads it from
            // IConfigurationManager.DisconnectTimeout, which defaults to 30 seconds and can be
            // changed.
            var cutoff = DateTime.UtcNow - DisconnectTimeout;
            foreach (var connection in connections.Values.Where(c => c.IsIdle && c.LastActive < cutoff).ToList())
            {
                Disconnect(connection, false).Wait();
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Type>();
            }
        }

        /// <summary>A hub method call sent to a client.</summary>
        internal sealed class ClientHubInvocation
        {
            public string H { get; set; }

            public string M { get; set; }

            public object[] A { get; set; }
        }

        private sealed class HubContext : IHubContext
        {
            public HubContext(ConnectionManager manager, string hubName)
            {
                Clients = new HubConnectionContext(manager, hubName, null);
                Groups = new GroupManager(manager, hubName);
            }

            public IHubConnectionContext<dynamic> Clients { get; }

            public IGroupManager Groups { get; }
        }

        private sealed class GroupManager : IGroupManager
        {
            private readonly ConnectionManager manager;
            private readonly string hubName;

            public GroupManager(ConnectionManager manager, string hubName)
            {
                this.manager = manager;
                this.hubName = hubName;
            }

            public Task Add(string connectionId, string groupName)
            {
                manager.GetConnection(connectionId)?.AddToGroup(hubName, groupName);
                return Task.FromResult(0);
            }

            public Task Remove(string connectionId, string groupName)
            {
                manager.GetConnection(connectionId)?.RemoveFromGroup(hubName, groupName);
                return Task.FromResult(0);
            }
        }

        private sealed class HubConnectionContext : IHubCallerConnectionContext<object>
        {
            private readonly ConnectionManager manager;
            private readonly string hubName;
            private readonly string callerConnectionId;

            public HubConnectionContext(ConnectionManager manager, string hubName, string callerConnectionId)
            {
                this.manager = manager;
                this.hubName = hubName;
                this.callerConnectionId = callerConnectionId;
            }

            public object All => Proxy(c => c.Subscribes(hubName));

            public object Caller => Proxy(c => c.ConnectionId == callerConnectionId);

            public object Client(string connectionId)
            {
                return Proxy(c => c.ConnectionId == connectionId);
            }

            public object Group(string groupName, params string[] excludeConnectionIds)
            {
                return Proxy(c => c.InGroup(hubName, groupName) && (excludeConnectionIds == null || !excludeConnectionIds.Contains(c.ConnectionId)));
            }

            private object Proxy(Func<Connection, bool> filter)
            {
                return new ClientProxy(manager, hubName, filter);
            }
        }

        /// <summary>Any method called on it is sent to the clients its filter picks.</summary>
        private sealed class ClientProxy : System.Dynamic.DynamicObject
        {
            private readonly ConnectionManager manager;
            private readonly string hubName;
            private readonly Func<Connection, bool> filter;

            public ClientProxy(ConnectionManager manager, string hubName, Func<Connection, bool> filter)
            {
                this.manager = manager;
                this.hubName = hubName;
                this.filter = filter;
            }

            public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder binder, object[] args, out object result)
            {
                result = manager.Send(hubName, filter, binder.Name, args);
                return true;
            }
        }
    }
}
