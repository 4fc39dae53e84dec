// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the SignalR 2 HTTP protocol for hubs on the
// OWIN 1.0 environment: negotiate, connect/reconnect (long polling or server-sent events), start, send (hub
// method invocation), poll, ping and abort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubDispatcher
    {
        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(110);
        private readonly ConnectionManager manager;

        public HubDispatcher(HubConfiguration configuration)
        {
            manager = ConnectionManager.For((configuration ?? new HubConfiguration()).Resolver ?? GlobalHost.DependencyResolver);
        }

        public async Task ProcessRequest(IDictionary<string, object> environment)
        {
            var request = new ServerRequest(environment);
            var path = request.Path.TrimEnd('/');
            var command = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();

            switch (command)
            {
                case "negotiate":
                    await Negotiate(request).ConfigureAwait(false);
                    return;
                case "ping":
                    await WriteJson(request, new { Response = "pong" }).ConfigureAwait(false);
                    return;
            }

            var connectionId = request["connectionToken"];
            if (string.IsNullOrEmpty(connectionId))
            {
                await WriteText(request, 400, "text/plain", "The connection id is in the incorrect format.").ConfigureAwait(false);
                return;
            }

            var transport = request["transport"];
            // Only long polling and server-sent events are served; webSockets and foreverFrame,
            // which SignalR 2 also accepts, get this 400.
            if (transport != "longPolling" && transport != "serverSentEvents")
            {
                await WriteText(request, 400, "text/plain", "Protocol error: Unknown transport.").ConfigureAwait(false);
                return;
            }

            switch (command)
            {
                case "connect":
                case "reconnect":
                    await Connect(request, connectionId, transport, command == "reconnect").ConfigureAwait(false);
                    return;
            }

            var connection = manager.GetConnection(connectionId);
            if (connection == null)
            {
                // Stopping a connection that is already gone is fine; anything else needs a live connection.
                await WriteText(request, command == "abort" ? 200 : 400, "text/plain", command == "abort" ? string.Empty : "Connection not found.").ConfigureAwait(false);
                return;
            }

            switch (command)
            {
                case "start":
                    await WriteJson(request, new { Response = "started" }).ConfigureAwait(false);
                    return;
                case "send":
                    await Send(request, connection).ConfigureAwait(false);
                    return;
                case "poll":
                    await Poll(request, connection).ConfigureAwait(false);
                    return;
                case "abort":
                    connection.Request = request;
                    await manager.Disconnect(connection, true).ConfigureAwait(false);
                    await WriteText(request, 200, "text/plain", string.Empty).ConfigureAwait(false);
                    return;
                default:
                    await WriteText(request, 404, "text/plain", string.Empty).ConfigureAwait(false);
                    return;
            }
        }

        private Task Negotiate(ServerRequest request)
        {
            var connectionId = Guid.NewGuid().ToString("D");
            // TryWebSockets is always false and any clientProtocol is echoed back unchecked, where
            // SignalR reports WebSocket support and picks a protocol version it supports.
            return WriteJson(request, new
            {
                Url = request.PathBase + request.Path.Substring(0, Math.Max(0, request.Path.TrimEnd('/').LastIndexOf('/'))),
                ConnectionToken = connectionId,
                ConnectionId = connectionId,
                KeepAliveTimeout = KeepAlive.TotalSeconds,
                DisconnectTimeout = manager.DisconnectTimeout.TotalSeconds,
                ConnectionTimeout = ConnectionTimeout.TotalSeconds,
                TryWebSockets = false,
                ProtocolVersion = string.IsNullOrEmpty(request["clientProtocol"]) ? "1.2" : request["clientProtocol"],
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0,
            });
        }

        private async Task Connect(ServerRequest request, string connectionId, string transport, bool reconnect)
        {
            var connection = manager.GetConnection(connectionId);
            if (connection == null)
            {
                var hubs = new List<HubDescriptor>();
                var connectionData = request["connectionData"];
                if (!string.IsNullOrEmpty(connectionData))
                {
                    foreach (var hub in JArray.Parse(connectionData))
                    {
                        var name = (string)(hub["name"] ?? hub["Name"]);
                        var descriptor = manager.FindHub(name);
                        if (descriptor == null)
                        {
                            await WriteText(request, 500, "text/plain", $"'{name}' Hub could not be resolved.").ConfigureAwait(false);
                            return;
                        }

                        hubs.Add(descriptor);
                    }
                }

                connection = manager.AddConnection(connectionId, hubs);
            }
            else if (!reconnect)
            {
                // A second transport tried for the same connection: the hubs were told of it already.
                reconnect = true;
            }

            connection.RequestStarted(request);
            try
            {
                if (transport == "serverSentEvents")
                {
                    await StreamEvents(request, connection, reconnect).ConfigureAwait(false);
                    return;
                }

                await manager.RaiseConnected(connection, reconnect).ConfigureAwait(false);
                if (reconnect)
                {
                    await WaitAndWriteMessages(request, connection).ConfigureAwait(false);
                }
                else
                {
                    await WriteJson(request, new { C = "0", S = 1, M = new object[0] }).ConfigureAwait(false);
                }
            }
            finally
            {
                connection.RequestEnded();
            }
        }

        private async Task Poll(ServerRequest request, Connection connection)
        {
            connection.RequestStarted(request);
            try
            {
                await WaitAndWriteMessages(request, connection).ConfigureAwait(false);
            }
            finally
            {
                connection.RequestEnded();
            }
        }

        private async Task WaitAndWriteMessages(ServerRequest request, Connection connection)
        {
            var cursor = await ReadCursor(request).ConfigureAwait(false);
            await connection.WaitForMessages(cursor, ConnectionTimeout, request.CallCancelled).ConfigureAwait(false);
            var messages = connection.TakeAfter(cursor, out var newCursor);
            await WriteText(request, 200, "application/json; charset=UTF-8", PersistentResponse(newCursor, messages, false)).ConfigureAwait(false);
        }

        private async Task StreamEvents(ServerRequest request, Connection connection, bool reconnect)
        {
            var environment = request.Environment;
            environment["owin.ResponseStatusCode"] = 200;
            var headers = environment["owin.ResponseHeaders"] as IDictionary<string, string[]>;
            if (headers != null)
            {
                headers["Content-Type"] = new[] { "text/event-stream" };
                headers["Cache-Control"] = new[] { "no-cache" };
            }

            var body = (Stream)environment["owin.ResponseBody"];
            var cursor = reconnect ? await ReadCursor(request).ConfigureAwait(false) : connection.LastMessageId;
            try
            {
                await WriteEvent(body, "initialized").ConfigureAwait(false);
                if (!reconnect)
                {
                    await WriteEvent(body, PersistentResponse(cursor, new string[0], true)).ConfigureAwait(false);
                }

                await manager.RaiseConnected(connection, reconnect).ConfigureAwait(false);
                var cancelled = request.CallCancelled;
                while (!connection.IsDisconnected && !cancelled.IsCancellationRequested)
                {
                    var messages = connection.TakeAfter(cursor, out var newCursor);
                    if (messages.Count > 0)
                    {
                        cursor = newCursor;
                        await WriteEvent(body, PersistentResponse(cursor, messages, false)).ConfigureAwait(false);
                        continue;
                    }

                    var wait = connection.WaitForMessages(cursor, TimeSpan.FromTicks(KeepAlive.Ticks / 3), cancelled);
                    await wait.ConfigureAwait(false);
                    if (!connection.IsDisconnected && connection.LastMessageId <= cursor)
                    {
                        await WriteEvent(body, "{}").ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is OperationCanceledException || ex is System.Net.HttpListenerException)
            {
                // The client went away; the disconnect timeout ends the connection unless it reconnects.
            }
        }

        private async Task Send(ServerRequest request, Connection connection)
        {
            connection.RequestStarted(request);
            try
            {
                var data = await request.ReadForm("data").ConfigureAwait(false);
                var invocation = JObject.Parse(data ?? "{}");
                var id = (string)invocation["I"];
                var descriptor = manager.FindHub((string)invocation["H"]);
                object response;
                try
                {
                    if (descriptor == null || !connection.Subscribes(descriptor.Name))
                    {
                        throw new InvalidOperationException($"'{(string)invocation["H"]}' Hub could not be resolved.");
                    }

                    var result = await manager.Invoke(connection, request, descriptor, (string)invocation["M"], invocation["A"] as JArray).ConfigureAwait(false);
                    response = new HubResponse { I = id, R = result };
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("SignalR: invoking '{0}.{1}' failed: {2}", (string)invocation["H"], (string)invocation["M"], ex);
                    response = new HubResponse { I = id, E = $"There was an error invoking Hub method '{(string)invocation["H"]}.{(string)invocation["M"]}'." };
                }

                await WriteJson(request, response).ConfigureAwait(false);
            }
            finally
            {
                connection.RequestEnded();
            }
        }

        private static async Task<long> ReadCursor(ServerRequest request)
        {
            var messageId = request["messageId"];
            if (string.IsNullOrEmpty(messageId) && request.Method == "POST")
            {
                messageId = await request.ReadForm("messageId").ConfigureAwait(false);
            }

            // Cursors here are plain numbers, and a missing or unparsable messageId counts as 0;
            // SignalR's message ids are opaque cursor strings.
            return long.TryParse(messageId, out var cursor) ? cursor : 0;
        }

        private static string PersistentResponse(long cursor, IEnumerable<string> messages, bool initialized)
        {
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("C");
                writer.WriteValue(cursor.ToString());
                if (initialized)
                {
                    writer.WritePropertyName("S");
                    writer.WriteValue(1);
                }

                writer.WritePropertyName("M");
                writer.WriteStartArray();
                foreach (var message in messages)
                {
                    writer.WriteRawValue(message);
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            return text.ToString();
        }

        private Task WriteJson(ServerRequest request, object value)
        {
            var text = new StringWriter();
            manager.Serializer.Serialize(text, value);
            return WriteText(request, 200, "application/json; charset=UTF-8", text.ToString());
        }

        private static async Task WriteText(ServerRequest request, int statusCode, string contentType, string text)
        {
            var environment = request.Environment;
            var bytes = Encoding.UTF8.GetBytes(text);
            environment["owin.ResponseStatusCode"] = statusCode;
            if (environment.TryGetValue("owin.ResponseHeaders", out var value) && value is IDictionary<string, string[]> headers)
            {
                headers["Content-Type"] = new[] { contentType };
                headers["Content-Length"] = new[] { bytes.Length.ToString() };
            }

            if (bytes.Length > 0)
            {
                await ((Stream)environment["owin.ResponseBody"]).WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            }
        }

        private static async Task WriteEvent(Stream body, string data)
        {
            var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            await body.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            await body.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>The answer to a hub method invocation.</summary>
        internal sealed class HubResponse
        {
            public string I { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public object R { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string E { get; set; }
        }
    }
}
