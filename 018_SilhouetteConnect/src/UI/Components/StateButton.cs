/*
 * A button whose look follows one shell event type. For events matching StateName, HandleEvent
 * switches between ActiveStyle and InactiveStyle according to the event's State. OnClick passes
 * the click on only while the active style is shown; otherwise it shows ErrorMessage in an error
 * box.
 */
using System.ComponentModel;
using Silhouette.Connect.Properties;
using Silhouette.Connect.UI;

namespace Silhouette.Connect.UI.Components
{
    internal class StateButton : NinePatchButton, IShellEventHandler
    {
        [Description("Name of state which enables/disabled this button")]
        [Category("State")]
        public ShellEventType StateName { get; set; }

        [Description("Message to display if button not available in current state")]
        [Category("State")]
        public string ErrorMessage { get; set; }

        [Description("Button style while state is active")]
        [Category("State")]
        public ButtonStyle ActiveStyle { get; set; }

        [Description("Button style while state is inactive")]
        [Category("State")]
        public ButtonStyle InactiveStyle { get; set; }

        protected override void OnClick(System.EventArgs e)
        {
            // The decision rests purely on the current Style. If ActiveStyle and InactiveStyle are
            // set to the same style, clicks always go through. Before any matching event arrives,
            // the designer-set style decides.
            if (Style == ActiveStyle)
            {
                base.OnClick(e);
            }
            else
            {
                FormExtensions.ErrorMessageBox(this, ErrorMessage, Resources.SilhouetteConnect);
            }
        }

        public void HandleEvent(ShellEventDetails evt)
        {
            // Events of other types are ignored, so several buttons can share one event stream and
            // each reacts only to its own type.
            if (evt.Type == StateName)
            {
                if (evt.State)
                {
                    Style = ActiveStyle;
                }
                else
                {
                    Style = InactiveStyle;
                }
            }
        }
    }
}
