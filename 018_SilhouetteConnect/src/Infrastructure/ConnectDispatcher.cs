/*
 * Placeholder IDispatcher: every member, including the InvokeRequired getter, throws
 * NotSupportedException, so any code that marshals work through this dispatcher fails when it
 * calls it.
 */
using System;
using Silhouette.Common.EventAggregation;

namespace Silhouette.Connect.Infrastructure
{
    public class ConnectDispatcher : IDispatcher
    {
        public bool InvokeRequired
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public void BeginInvoke(Action action)
        {
            throw new NotSupportedException();
        }

        public void Invoke(Action action)
        {
            throw new NotSupportedException();
        }
    }
}
