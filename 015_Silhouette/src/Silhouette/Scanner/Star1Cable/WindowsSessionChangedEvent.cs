/*
 * Event carrying a single flag, Active, for a change in the Windows session.
 */
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class WindowsSessionChangedEvent : Event
    {
        public WindowsSessionChangedEvent(bool active)
        {
            Active = active;
        }

        public bool Active { get; }
    }
}
