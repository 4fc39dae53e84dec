using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// A warning sign placed next to an invalid field. The sign itself is <see cref="InnerControl"/>, which is
    /// what a tool tip explaining the error is attached to.
    /// </summary>
    public class ValidationError : UserControl
    {
        public ValidationError()
        {
            InnerControl = new PictureBox
            {
                Dock = DockStyle.Fill,
                Image = Resources.dialog_warning,
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent,
            };
            BackColor = Color.Transparent;
            Controls.Add(InnerControl);
        }

        public Control InnerControl { get; }
    }
}
