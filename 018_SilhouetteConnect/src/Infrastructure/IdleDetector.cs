/*
 * Windows Forms message filter that raises UserInteraction whenever a listened-for window message
 * passes through the application's message loop. It only observes once registered as a message
 * filter and never consumes messages.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Silhouette.Connect.Infrastructure
{
    [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class IdleDetector : IMessageFilter
    {
        private const int WmKeyDown = 0x0100;
        private const int WmMouseMove = 0x0200;
        private const int WmLeftButtonDown = 0x0201;
        private const int WmRightButtonDown = 0x0204;
        private const int WmMouseWheel = 0x020A;

        /// <summary>
        /// Message ids that count as interaction; the default set covers key presses, mouse moves,
        /// left and right clicks and wheel turns.
        /// </summary>
        private readonly ISet<int> eventsToListen;

        /// <summary>
        ///     User has been detected as having interacted with the system
        /// </summary>
        public event EventHandler<EventArgs> UserInteraction;

        public IdleDetector()
        {
            this.eventsToListen = new HashSet<int>
            {
                WmMouseMove,
                WmMouseWheel,
                WmLeftButtonDown,
                WmRightButtonDown,
                WmKeyDown,
            };
        }

        /// <summary>
        /// The caller's set is stored as given, not copied; a null set makes PreFilterMessage throw
        /// NullReferenceException.
        /// </summary>
        public IdleDetector(ISet<int> eventsToListen)
        {
            this.eventsToListen = eventsToListen;
        }

        public bool PreFilterMessage(ref Message message)
        {
            if (this.eventsToListen.Contains(message.Msg))
            {
                this.UserInteraction?.Invoke(this, EventArgs.Empty);
            }
            // Returning false passes every message on to its target, so input is never blocked.
            return false;
        }
    }
}
