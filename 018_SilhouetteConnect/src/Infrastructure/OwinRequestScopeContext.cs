using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Castle.MicroKernel.Lifestyle.Scoped;
using Castle.MicroKernel.Resolvers;
using Castle.MicroKernel.SubSystems.Conversion;
using Castle.Windsor;
using Microsoft.Owin;
using Owin;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// OwinRequestScopeContext.
    /// </summary>
    /// <seealso cref="IOwinRequestScopeContext" />
    public class OwinRequestScopeContext : IOwinRequestScopeContext
    {
        /// <summary>
        /// The call context key.
        /// </summary>
        private const string CallContextKey = "owin.reqscopecontext";

        /// <summary>
        /// The timestamp
        /// </summary>
        private readonly DateTime utcTimestamp = System.DateTime.UtcNow;

        /// <summary>
        /// The items
        /// </summary>
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public static IOwinRequestScopeContext Current
        {
            // Never returns null: a missing context is created on first read.
            get
            {
                // Logical call context flows across awaits and child tasks, so continuations of
                // the same request see the same context.
                var context = CallContext.LogicalGetData(CallContextKey) as IOwinRequestScopeContext;
                // Lazily creates and stores a context, so the first read in a flow fixes its
                // timestamp.
                if (context == null)
                    CallContext.LogicalSetData(CallContextKey, context = new OwinRequestScopeContext());
                return context;
            }
            set { CallContext.LogicalSetData(CallContextKey, value); }
        }

        /// <summary>
        /// Ends the request.
        /// </summary>
        public void EndRequest()
        {
            // Clears the slot. A later read of Current creates a fresh context with a new
            // timestamp.
            CallContext.FreeNamedDataSlot(CallContextKey);
        }


        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public IDictionary<string, object> Items
        {
            // Concurrent because parallel continuations of one request can share this dictionary.
            get { return items; }
        }

        /// <summary>
        /// Gets the timestamp of current request.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public DateTime Timestamp
        {
            // Stored as UTC and converted to local time on every read.
            get { return utcTimestamp.ToLocalTime(); }
        }
    }
}
