namespace Silhouette.Connect.Authentication.Standalone
{
    using System.Security.Principal;

    public class WindowsIdentityProvider : IWindowsIdentityProvider
    {
        public WindowsIdentity GetCurrent()
        {
            return WindowsIdentity.GetCurrent();
        }
    }
}
