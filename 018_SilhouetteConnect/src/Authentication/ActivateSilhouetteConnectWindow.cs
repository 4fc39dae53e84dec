/*
 * Brings the main shell window to the front by running SetForegroundWindow on the form's UI thread
 * through Invoke, and does nothing when the main form is not a ShellForm.
 */
namespace Silhouette.Connect.Authentication
{
    public class ActivateSilhouetteConnectWindow : IActivateSilhouetteConnectWindow
    {
        public void BringSilhouetteConnectToForeground()
        {
            if (Program.MainForm is ShellForm shellForm)
            {
                shellForm.Invoke((System.Action)(() =>
                {
                    NativeMethods.SetForegroundWindow(shellForm.Handle);
                }));
            }
        }
    }
}
