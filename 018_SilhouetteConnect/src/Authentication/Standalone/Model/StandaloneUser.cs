namespace Silhouette.Connect.Authentication.Standalone.Model
{
    using System;

    /// <summary>
    /// The staff user that a Windows account signs in as on a standalone machine.
    /// </summary>
    public class StandaloneUser
    {
        public StandaloneUser(Guid staffUserId, string userName)
        {
            this.StaffUserId = staffUserId;
            this.UserName = userName;
        }

        public Guid StaffUserId { get; }

        public string UserName { get; }
    }
}
