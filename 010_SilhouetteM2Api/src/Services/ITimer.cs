/*
 * Timer abstraction that raises Elapsed once it has been started.
 */
using System;
using System.Timers;

namespace Silhouette.M2.Api.Services
{
    public interface ITimer
    {
        event EventHandler Elapsed;

        void Start();

        void Stop();
    }
}
