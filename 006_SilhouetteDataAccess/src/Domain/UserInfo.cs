/*
 * Holds one user's id, type and a rights value per area, and adds extension checks that a
 * permissions object has every bit of a requested user or product right.
 */
using System;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Domain
{
    public static class IUserPermissionsExtensions
    {
        /// <summary>
        /// Bitwise test that passes only if all requested bits are held. Holding A when asked for
        /// A|B gives A, not A|B, so false. A zero request always passes.
        /// </summary>
        public static bool HasUserRights(this IUserPermissions permission, UserRights requiredRight) => (permission.UserRights & requiredRight) == requiredRight;
        public static bool HasProductRights(this IUserPermissions permission, ProductRights requiredRight) => (permission.ProductRights & requiredRight) == requiredRight;
    }

    public class UserInfo : IUserInfo, IUserPermissions
    {
        public Guid Id { get; set; }
        public UserType Type { get; set; }
        public AssessmentRights AssessmentRights { get; set; }
        public ImagingRights ImagingRights { get; set; }
        public OrderRights OrderRights { get; set; }
        public OrganizationRights OrganizationRights { get; set; }
        public PatientRights PatientRights { get; set; }
        public ProductRights ProductRights { get; set; }
        public UnitRights UnitRights { get; set; }
        public UserRights UserRights { get; set; }
        public WoundRights WoundRights { get; set; }
    }
}
