using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Silhouette.M2.Api.Tests
{
    /// <summary>A SignalR 2 client of one hub that records every hub call it receives.</summary>
    public sealed class HubClient : IDisposable
    {
        /// <summary>
        /// SignalR handlers add calls on their own threads while the test thread blocks in TryTake.
        /// </summary>
        private readonly BlockingCollection<KeyValuePair<string, IList<JToken>>> received = new BlockingCollection<KeyValuePair<string, IList<JToken>>>();

        private HubClient(string url, string hubName, IDictionary<string, string> queryString, params string[] clientMethods)
        {
            Connection = new HubConnection(url, queryString);
            Proxy = Connection.CreateHubProxy(hubName);
            foreach (var method in clientMethods)
            {
                var name = method;
                // Subscriptions are made in the constructor, before Start is called, so no call
                // arriving after connecting is missed.
                Proxy.Subscribe(name).Received += args => received.Add(new KeyValuePair<string, IList<JToken>>(name, args));
            }
        }

        public HubConnection Connection { get; }

        public IHubProxy Proxy { get; }

        /// <summary>A camera, connecting the way the scanner's SignalRConnection does (url ".../signalr", server-sent events).</summary>
        public static HubClient Camera(CameraApiServer server, string sessionId, string serial)
        {
            // The query string values identify this camera to the hub.
            var client = new HubClient(server.BaseAddress + "signalr", "WirelessStarHub",
                new Dictionary<string, string> { { "SerialNo", serial }, { "ModelNo", "2" }, { "RevisionNo", "1" }, { "SessionId", sessionId }, { "AllocatedIp", "::1" } },
                "CameraUnpaired", "UpdateState", "PairedCameraCheck", "CameraCommand");
            // Server-sent events is forced rather than negotiated.
            client.Connection.Start(new ServerSentEventsTransport()).Wait(TimeSpan.FromSeconds(20));
            return client;
        }

        /// <summary>A browser page of the website, on the "central" hub.</summary>
        public static HubClient Browser(CameraApiServer server, string sessionId, Guid? staffUserId = null)
        {
            var query = new Dictionary<string, string> { { "s", sessionId } };
            if (staffUserId.HasValue)
            {
                query["staff"] = staffUserId.Value.ToString();
            }

            var client = new HubClient(server.BaseAddress, "central", query,
                "cameraPaired", "cameraDisconnected", "notifyImageCapture");
            client.Connection.Start().Wait(TimeSpan.FromSeconds(20));
            return client;
        }

        /// <summary>The arguments of the next call of the method (earlier calls of other methods are skipped).</summary>
        public IList<JToken> Next(string method, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // Math.Max keeps the timeout at 0 once the deadline has passed. Any negative timeout
            // other than -1 throws, and -1 would wait forever.
            while (received.TryTake(out var call, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                // Calls to other methods are taken off the queue and lost; a later Next cannot see
                // them.
                if (call.Key == method)
                {
                    return call.Value;
                }
            }

            throw new Xunit.Sdk.XunitException($"'{method}' was not received");
        }

        /// <summary>True when the method is called within the time.</summary>
        public bool Receives(string method, int timeoutMs = 1500)
        {
            try
            {
                Next(method, timeoutMs);
                return true;
            }
            catch (Xunit.Sdk.XunitException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Connection.Stop(TimeSpan.FromSeconds(10));
            Connection.Dispose();
        }
    }
}
