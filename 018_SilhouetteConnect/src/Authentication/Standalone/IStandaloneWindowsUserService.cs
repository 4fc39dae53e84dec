namespace Silhouette.Connect.Authentication.Standalone
{
    using System.Security.Principal;
    using Silhouette.Connect.Authentication.Standalone.Model;

    /// <summary>
    /// Finds the local staff user of a Windows account on a standalone machine.
    /// </summary>
    public interface IStandaloneWindowsUserService
    {
        /// <summary>
        /// Returns null when no enabled local staff user has the account's name.
        /// </summary>
        StandaloneUser GetUser(WindowsIdentity windowsIdentity);
    }
}
