/*
 * Event wrapping one received SdrDataPart. A null part is rejected at construction, so Part is
 * never null.
 */
using System;
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class SdrPartReceivedEvent : Event
    {
        public SdrPartReceivedEvent(SdrDataPart part)
        {
            Part = part ?? throw new ArgumentNullException(nameof(part));
        }

        public SdrDataPart Part { get; }
    }
}
