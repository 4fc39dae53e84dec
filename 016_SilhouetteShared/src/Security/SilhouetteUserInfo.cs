/*
 * Immutable description of the caller that can only be built through its factory methods. Staff
 * users carry a staff id and no client id, while system clients carry a client id and no staff id.
 * Description and the Is* flags read whichever of these the Type says is present.
 */
namespace Silhouette.Shared.Security
{
    using System;

    public class SilhouetteUserInfo
    {
        /// <summary>
        /// Separate from Silhouette.Shared.UserType, because this one also includes SystemClient.
        /// </summary>
        public enum UserType { SystemClient, ClinicalUser, HomeUser }

        public UserType Type { get; }
        public string ClientId { get; }
        public Guid? StaffUserId { get; }

        private SilhouetteUserInfo(UserType type, Guid? staffUserId, string clientId)
        {
            Type = type;
            StaffUserId = staffUserId;
            ClientId = clientId;
        }

        public static SilhouetteUserInfo CreateForClinicalUser(Guid staffUserId)
        {
            return new SilhouetteUserInfo(UserType.ClinicalUser, staffUserId, null);
        }

        public static SilhouetteUserInfo CreateForHomeUser(Guid staffUserId)
        {
            return new SilhouetteUserInfo(UserType.HomeUser, staffUserId, null);
        }

        public static SilhouetteUserInfo CreateForSystemClient(string clientId)
        {
            // A system client's Description is its client id, so a null client id is rejected
            // here.
            if (null == clientId)
            {
                throw new ArgumentNullException("clientId");
            }
            return new SilhouetteUserInfo(UserType.SystemClient, null, clientId);
        }

        public string Description
        {
            get
            {
                if (IsSystemClient)
                {
                    return ClientId;
                }
                // Both staff factories always set StaffUserId, so this returns the Guid's text
                // form.
                return StaffUserId.ToString();
            }
        }

        public bool IsSystemClient => Type == UserType.SystemClient;

        public bool IsClinicalUser => Type == UserType.ClinicalUser;
        public bool IsHomeUser => Type == UserType.HomeUser;
    }
}
