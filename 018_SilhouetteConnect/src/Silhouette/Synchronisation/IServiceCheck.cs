/*
 * Declares a ping that returns a PingResult, and a way to read the last exception.
 */
using System;
using Silhouette.Common.Threading;

namespace Silhouette.Synchronisation;

public interface IServiceCheck
{
    PingResult Ping(IAsyncProcessHost host);
    Exception GetLastException();
}
