using System;
using System.Collections.Generic;
using Silhouette.Common.EventAggregation;
using Silhouette.Connect.UI;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// A view the shell shows is brought up to date with every cached state, and with the states its own handling
    /// changes.
    /// </summary>
    public class ShellFormTests
    {
        [Fact]
        public void Replay_ends_once_a_state_the_view_changed_has_been_replayed()
        {
            var received = new List<ShellEventDetails>();
            UiThread.Run(() =>
            {
                using (var form = new ShellForm(new ShellView(), null, new EventAggregator(null)))
                {
                    IShell shell = form;
                    // SettingsChanged is fired before the replay, so it is among the cached states
                    // replayed.
                    shell.FireEvent(new ShellEventDetails(ShellEventType.SettingsChanged, true, null));

                    shell.RefireNonTransientEvents(new Handler(evt =>
                    {
                        received.Add(evt);
                        // Guards against a replay that restarts on every change the handler makes.
                        Assert.True(received.Count < 10, "the replay does not end");
                        // The handler turns ScannerPresent false into true; that change is
                        // replayed once more, and then the replay stops.
                        if (evt.Type == ShellEventType.ScannerPresent && !evt.State)
                        {
                            shell.FireEvent(new ShellEventDetails(ShellEventType.ScannerPresent, true, null));
                        }
                    }));
                }
            }, TimeSpan.FromSeconds(20));

            // Three events in all, the last being the ScannerPresent state the handler changed to
            // true.
            Assert.Equal(3, received.Count);
            Assert.True(received[2].State);
        }

        private sealed class Handler : IShellEventHandler
        {
            private readonly Action<ShellEventDetails> handle;

            public Handler(Action<ShellEventDetails> handle) => this.handle = handle;

            public void HandleEvent(ShellEventDetails evt) => handle(evt);
        }
    }
}
