namespace Silhouette.Connect.Authentication
{
    /// <summary>
    /// Brings the main window back to the front, e.g. after the sign-in in the system browser.
    /// </summary>
    public interface IActivateSilhouetteConnectWindow
    {
        void BringSilhouetteConnectToForeground();
    }
}
