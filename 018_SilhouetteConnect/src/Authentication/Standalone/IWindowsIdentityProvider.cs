namespace Silhouette.Connect.Authentication.Standalone
{
    using System.Security.Principal;

    /// <summary>
    /// The Windows account this program runs as.
    /// </summary>
    public interface IWindowsIdentityProvider
    {
        WindowsIdentity GetCurrent();
    }
}
