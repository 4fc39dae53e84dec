/*
 * Event carrying one Enabled flag, fixed at construction.
 */
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Star1Cable;

public sealed class SendCameraStatusEvent : Event
{
    public bool Enabled { get; }

    public SendCameraStatusEvent(bool enabled)
    {
        Enabled = enabled;
    }
}
