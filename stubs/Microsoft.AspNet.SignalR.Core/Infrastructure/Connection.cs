// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): one client connection, with the hubs it
// subscribed to, its groups and the messages waiting to be sent to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public class Connection
    {
        private readonly object lockObject = new object();
        /// <summary>
        /// Messages stay here until the client reads past them, with no upper limit. SignalR
        /// instead caps its buffer with DefaultMessageBufferSize, which defaults to 1000.
        /// </summary>
        private readonly List<KeyValuePair<long, string>> messages = new List<KeyValuePair<long, string>>();
        private readonly HashSet<string> groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private TaskCompletionSource<bool> signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private long lastMessageId;
        private int openRequests;
        private int disconnected;

        internal Connection(string connectionId, IList<HubDescriptor> hubs)
        {
            ConnectionId = connectionId;
            Hubs = hubs;
            LastActive = DateTime.UtcNow;
        }

        public string ConnectionId { get; }

        internal IList<HubDescriptor> Hubs { get; }

        /// <summary>The latest request of this connection: the context of OnConnected/OnDisconnected.</summary>
        internal ServerRequest Request { get; set; }

        internal DateTime LastActive { get; private set; }

        internal bool IsDisconnected => disconnected != 0;

        internal bool IsIdle
        {
            get
            {
                lock (lockObject)
                {
                    return openRequests == 0;
                }
            }
        }

        internal long LastMessageId
        {
            get
            {
                lock (lockObject)
                {
                    return lastMessageId;
                }
            }
        }

        internal bool Subscribes(string hubName)
        {
            return Hubs.Any(h => string.Equals(h.Name, hubName, StringComparison.OrdinalIgnoreCase));
        }

        internal bool InGroup(string hubName, string groupName)
        {
            lock (lockObject)
            {
                return groups.Contains(hubName + "." + groupName);
            }
        }

        internal void AddToGroup(string hubName, string groupName)
        {
            lock (lockObject)
            {
                groups.Add(hubName + "." + groupName);
            }
        }

        internal void RemoveFromGroup(string hubName, string groupName)
        {
            lock (lockObject)
            {
                groups.Remove(hubName + "." + groupName);
            }
        }

        internal void Enqueue(string message)
        {
            TaskCompletionSource<bool> toSignal;
            lock (lockObject)
            {
                messages.Add(new KeyValuePair<long, string>(++lastMessageId, message));
                toSignal = signal;
                signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            toSignal.TrySetResult(true);
        }

        /// <summary>
        /// The messages after the cursor the client last received; those up to it are dropped.
        /// </summary>
        internal IList<string> TakeAfter(long cursor, out long newCursor)
        {
            lock (lockObject)
            {
                messages.RemoveAll(m => m.Key <= cursor);
                newCursor = Math.Max(cursor, lastMessageId);
                return messages.Select(m => m.Value).ToList();
            }
        }

        /// <summary>Completes when a message after the cursor is there, the connection ends, or the timeout passes.</summary>
        internal Task WaitForMessages(long cursor, TimeSpan timeout, CancellationToken cancellationToken)
        {
            Task waitFor;
            lock (lockObject)
            {
                if (lastMessageId > cursor || IsDisconnected)
                {
                    return Task.FromResult(0);
                }

                waitFor = signal.Task;
            }

            return Task.WhenAny(waitFor, Task.Delay(timeout, cancellationToken));
        }

        internal void RequestStarted(ServerRequest request)
        {
            lock (lockObject)
            {
                openRequests++;
                Request = request;
                LastActive = DateTime.UtcNow;
            }
        }

        internal void RequestEnded()
        {
            lock (lockObject)
            {
                openRequests--;
                LastActive = DateTime.UtcNow;
            }
        }

        /// <summary>True the first time only; wakes any request waiting for messages.</summary>
        internal bool MarkDisconnected()
        {
            if (Interlocked.Exchange(ref disconnected, 1) != 0)
            {
                return false;
            }

            TaskCompletionSource<bool> toSignal;
            lock (lockObject)
            {
                toSignal = signal;
            }

            toSignal.TrySetResult(true);
            return true;
        }
    }
}
