namespace Silhouette.Connect.Authentication.Standalone
{
    using System;
    using System.Security.Principal;
    using Silhouette.Connect.Authentication.Standalone.Model;
    using Silhouette.DataAccess.Repositories;

    /// <summary>
    /// Matches a Windows account to the local staff user with the same user name, first as "DOMAIN\name", then as
    /// the bare name.
    /// </summary>
    public class StandaloneWindowsUserService : IStandaloneWindowsUserService
    {
        private readonly IStaffUserRepository staffUserRepository;

        public StandaloneWindowsUserService(IStaffUserRepository staffUserRepository)
        {
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
        }

        public StandaloneUser GetUser(WindowsIdentity windowsIdentity)
        {
            if (windowsIdentity == null)
            {
                throw new ArgumentNullException(nameof(windowsIdentity));
            }

            var fullName = windowsIdentity.Name;
            // The full "DOMAIN\name" is tried first, so a user stored with the domain wins over
            // one stored with the bare name.
            var staffUser = this.staffUserRepository.GetLocalUser(fullName);
            if (staffUser == null)
            {
                // Only the part after the last backslash is tried, so "DOMAIN\name" becomes
                // "name"; a name without a backslash gets no second lookup.
                var separator = fullName.LastIndexOf('\\');
                if (separator >= 0)
                {
                    staffUser = this.staffUserRepository.GetLocalUser(fullName.Substring(separator + 1));
                }
            }

            // The user name comes from the stored user, so it can differ from the Windows account
            // name.
            return staffUser == null ? null : new StandaloneUser(staffUser.Id, staffUser.UserName);
        }
    }
}
