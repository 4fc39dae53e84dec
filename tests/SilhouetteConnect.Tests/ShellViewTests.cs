using System;
using System.Windows.Forms;
using Silhouette.Connect.UI;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// A shell view hands each shell event to the handlers among its controls.
    /// </summary>
    public class ShellViewTests
    {
        [Fact]
        public void A_control_inside_a_nested_view_handles_an_event_once()
        {
            var handled = 0;
            UiThread.Run(() =>
            {
                using (var view = new ShellView())
                {
                    var nested = new ShellView();
                    nested.Controls.Add(new HandlerControl(() => handled++));
                    // The handler sits two levels down; the outer view reaches it through the
                    // nested view and must call it once, not once per level.
                    view.Controls.Add(nested);

                    ((IShellEventHandler)view).HandleEvent(new ShellEventDetails(ShellEventType.SettingsChanged, null));
                }
            }, TimeSpan.FromSeconds(20));

            Assert.Equal(1, handled);
        }

        private sealed class HandlerControl : Control, IShellEventHandler
        {
            private readonly Action handle;

            public HandlerControl(Action handle) => this.handle = handle;

            public void HandleEvent(ShellEventDetails evt) => handle();
        }
    }
}
