/*
 * Declares enabling or disabling user interaction, and adding or removing child Windows Forms
 * controls.
 */
using System.Windows.Forms;

namespace Silhouette.Connect.UI;

public interface ILightboxHost
{
    void EnableUserInteraction();
    void DisableUserInteraction();
    void AddChildControl(Control c);
    void RemoveChildControl(Control c);
}
