/*
 * A lightbox is both a shell event handler and a host for child controls; it is shown through
 * ShowDialog, which returns an untyped result.
 */
using System.Windows.Forms;

namespace Silhouette.Connect.UI;

public interface ILightbox : IShellEventHandler, ILightboxHost
{
    object ShowDialog();
    void Close();
    void ParentSizeChanged();
    
    bool CanBeLocked { get; }
    IButtonControl AcceptButton { get; }
    IButtonControl CancelButton { get; }
}
