/*
 * Puts message box display behind an interface, so callers receive a DialogResult from it.
 */
using System.Windows.Forms;

namespace Silhouette.Connect.UI;

public interface IMessageBoxService
{
    DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
}
