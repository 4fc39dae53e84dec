/*
 * Forwards IMessageBoxService calls to the WinForms MessageBox and returns the DialogResult of the
 * button the user pressed.
 */
using System.Windows.Forms;

namespace Silhouette.Connect.UI
{
    public class MessageBoxService : IMessageBoxService
    {
        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
