using System;
using System.Windows.Forms;

namespace Silhouette.Connect.UI;

public interface IShellView
{
    /// <summary>
    /// Assigned by the shell when the view is shown.
    /// </summary>
    IShell Shell { get; set; }
    string Title { get; }

    bool CanBeLocked { get; }
    /// <summary>
    /// Tells the shell to ask the user before closing while this view is shown.
    /// </summary>
    bool RequiresExitConfirmation { get; }
    bool HasUnsavedChanges { get;  }
    
    IButtonControl AcceptButton { get; }
    IButtonControl CancelButton { get; }

    event EventHandler TitleChanged;
    /// <summary>
    /// Receives the argument passed in when the shell moves to this view.
    /// </summary>
    void DisplayingToUser(object obj);

    void DisplayedToUser();
    void HidingFromUser();
    
    // Called when the ILightbox which is currently displaying this
    // IShellView has been dismissed
    void LightboxDismissed();
    /// <summary>
    /// Called once the shell drops the view.
    /// </summary>
    void Removed();
    /// <summary>
    /// Returning false stops the shell from closing.
    /// </summary>
    bool CanShellClose();
}
