using System;
using System.Collections.Generic;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Values kept for the length of one OWIN request.
    /// </summary>
    public interface IOwinRequestScopeContext
    {
        IDictionary<string, object> Items { get; }

        DateTime Timestamp { get; }

        void EndRequest();
    }
}
