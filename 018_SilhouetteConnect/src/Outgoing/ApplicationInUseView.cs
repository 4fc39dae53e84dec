using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.Properties;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Components;

namespace Silhouette.Connect.Outgoing
{
    /// <summary>
    /// Shown instead of the start-up view when SilhouetteConnect already runs for another user on this machine (or
    /// its web port is taken). It only lets the user exit.
    /// </summary>
    public class ApplicationInUseView : ShellView
    {
        /// <summary>
        /// Replaces the usual start-up view, so it builds only a message and an exit button.
        /// </summary>
        public ApplicationInUseView()
        {
            Title = Resources.SilhouetteConnect;
            BackColor = Color.White;

            var message = new Label
            {
                Text = "SilhouetteConnect is already running for another user on this computer. Only one user can run it at a time.",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
            };

            var exitButton = new NinePatchButton
            {
                Text = Resources.ExitButtonLabel,
                Style = ButtonStyle.Grey,
                Image = Resources.icon_exit_small,
                DisabledImage = Resources.icon_exit_small_disabled,
                Size = new Size(160, 48),
                Anchor = AnchorStyles.None,
            };
            // Exits directly, because this instance cannot be used while the other one runs.
            exitButton.Click += (sender, e) => Shell.ExitApplication();

            var buttonPanel = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 80, ColumnCount = 1, RowCount = 1 };
            buttonPanel.Controls.Add(exitButton, 0, 0);

            // The Fill label is added before the bottom panel, so the panel docks first and the
            // label fills only the space above it.
            Controls.Add(message);
            Controls.Add(buttonPanel);

            // Enter and Escape both exit, since exit is the only action.
            AcceptButton = exitButton;
            CancelButton = exitButton;
        }

        /// <summary>
        /// Exiting from here asks for no confirmation.
        /// </summary>
        public override bool RequiresExitConfirmation => false;
    }
}
