using System;
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Tests
{
    /// <summary>Runs every dispatched call at once on the calling thread.</summary>
    internal sealed class SyncDispatcher : IDispatcher
    {
        public bool InvokeRequired => false;
        public void BeginInvoke(Action action) => action();
        public void Invoke(Action action) => action();
    }
}
