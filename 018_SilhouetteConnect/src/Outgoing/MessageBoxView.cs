using System;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Components;

namespace Silhouette.Connect.Outgoing
{
    /// <summary>
    /// A message shown in a Query lightbox, with one button per label. One label answers OK; two answer Yes and No;
    /// three answer Yes, No and Cancel. The first button is the accept button and the last the cancel button.
    /// </summary>
    public class MessageBoxView : ShellView
    {
        private static readonly DialogResult[][] Results =
        {
            new[] { DialogResult.OK },
            new[] { DialogResult.Yes, DialogResult.No },
            new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel },
        };

        public MessageBoxView(string text, string caption, MessageBoxIcon icon, params string[] buttonLabels)
        {
            if (buttonLabels == null || buttonLabels.Length < 1 || buttonLabels.Length > Results.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(buttonLabels), "One to three button labels are needed.");
            }

            Title = caption;
            Icon = icon;
            BackColor = Color.White;

            var message = new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                Padding = new Padding(0, 10, 0, 10),
            };

            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 50,
            };

            DialogResult[] results = Results[buttonLabels.Length - 1];
            NinePatchButton[] created = new NinePatchButton[buttonLabels.Length];
            // Added last first, so that right to left the buttons read in the order given.
            for (int i = buttonLabels.Length - 1; i >= 0; i--)
            {
                DialogResult result = results[i];
                var button = new NinePatchButton
                {
                    Text = buttonLabels[i],
                    Style = i == 0 ? ButtonStyle.Blue : ButtonStyle.Grey,
                    AutoSize = true,
                    MinimumSize = new Size(120, 40),
                };
                button.Click += (sender, e) => Shell.MoveToPreviousView(result);
                buttons.Controls.Add(button);
                created[i] = button;
            }

            AcceptButton = created[0];
            CancelButton = created[created.Length - 1];

            Controls.Add(message);
            Controls.Add(buttons);
            Size = new Size(480, 180);
        }

        public MessageBoxIcon Icon { get; }

        public override bool RequiresExitConfirmation => false;
    }
}
