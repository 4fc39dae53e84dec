using System;
using System.Security.Claims;
using Silhouette.Shared.Security;
using Xunit;

namespace Silhouette.Shared.Tests
{
    public class ClaimsPrincipalExtensionsTests
    {
        /// <summary>
        /// The flags start at 2. ViewAndEdit is the only named combination, with value 6.
        /// </summary>
        [Flags]
        private enum PatientRights
        {
            None = 0,
            View = 2,
            Edit = 4,
            ViewAndEdit = View | Edit,
            Delete = 8,
        }

        /// <summary>
        /// This enum is byte-backed so that HasRights hits its non-int check.
        /// </summary>
        private enum ByteRights : byte
        {
            View = 1,
        }

        private static readonly Guid StaffUserId = Guid.Parse("6b1e2f1c-58a4-4a7e-9d43-0c1f9c7d2a11");

        private static ClaimsPrincipal Principal(params Claim[] claims)
        {
            // A non-empty authentication type makes the identity authenticated.
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "token"));
        }

        /// <summary>A clinical staff user's token from the token service.</summary>
        private static ClaimsPrincipal ClinicalUser(params Claim[] extra)
        {
            var principal = Principal(
                new Claim("sub", StaffUserId.ToString()),
                new Claim("client_id", "silhouette_connect"),
                new Claim("staff_user_type", "Clinical"),
                new Claim("PatientRights", ((int)PatientRights.ViewAndEdit).ToString()));
            ((ClaimsIdentity)principal.Identity).AddClaims(extra);
            return principal;
        }

        [Fact]
        public void A_token_service_identity_gives_its_staff_user_id_rights_and_user_info()
        {
            var principal = ClinicalUser();

            Assert.Equal(StaffUserId, principal.GetStaffUserId());
            Assert.True(principal.HasRights(PatientRights.View));
            // The combined right holds because 6 contains both 2 and 4.
            Assert.True(principal.HasRights(PatientRights.ViewAndEdit));
            // Delete (8) is not part of 6.
            Assert.False(principal.HasRights(PatientRights.Delete));

            var userInfo = principal.GetUserInfo();
            Assert.True(userInfo.IsClinicalUser);
            Assert.Equal(StaffUserId, userInfo.StaffUserId);
        }

        [Fact]
        public void GetStaffUserId_falls_back_on_the_id_claim_when_sub_is_missing_or_not_a_guid()
        {
            // "user" is not a Guid, so the id claim supplies the staff user id.
            Assert.Equal(StaffUserId, Principal(new Claim("sub", "user"), new Claim("id", StaffUserId.ToString())).GetStaffUserId());
            // No claim holds a Guid, so the result is null rather than an exception.
            Assert.Null(Principal(new Claim("sub", "user")).GetStaffUserId());
        }

        [Fact]
        public void HasRights_needs_a_parsable_rights_claim_but_a_system_client_has_every_right()
        {
            Assert.False(Principal(new Claim("sub", StaffUserId.ToString())).HasRights(PatientRights.View));
            // "lots" does not parse as a number, so no rights are granted.
            Assert.False(Principal(new Claim("PatientRights", "lots")).HasRights(PatientRights.View));
            // A null principal returns false instead of throwing.
            Assert.False(((ClaimsPrincipal)null).HasRights(PatientRights.View));
            Assert.True(Principal(new Claim("client_system", "true")).HasRights(PatientRights.Delete));
            // client_system matches only the exact text "true"; "True" is not enough.
            Assert.False(Principal(new Claim("client_system", "True")).HasRights(PatientRights.Delete));
        }

        [Fact]
        public void HasRights_refuses_a_non_int_enum_and_an_unnamed_combination()
        {
            var principal = ClinicalUser();

            Assert.Throws<InvalidOperationException>(() => principal.HasRights(ByteRights.View));
            // View | Delete is 10, which has no name in the enum, so it is refused even though
            // both flags exist.
            Assert.Throws<ArgumentOutOfRangeException>(() => principal.HasRights(PatientRights.View | PatientRights.Delete));
        }

        [Fact]
        public void GetUserInfo_tells_home_users_and_system_clients_apart_and_refuses_incomplete_identities()
        {
            // A staff_user_type of "1" marks a home user.
            var homeUser = Principal(new Claim("sub", StaffUserId.ToString()), new Claim("staff_user_type", "1"));
            Assert.True(homeUser.GetUserInfo().IsHomeUser);

            var systemClient = Principal(new Claim("client_system", "true"), new Claim("client_id", "integration_engine"),
                new Claim("sub", StaffUserId.ToString()));
            var clientInfo = systemClient.GetUserInfo();
            Assert.True(clientInfo.IsSystemClient);
            Assert.Equal("integration_engine", clientInfo.ClientId);
            // A system client gets no staff user id even when a sub claim is present.
            Assert.Null(clientInfo.StaffUserId);

            // A system client without client_id is refused.
            Assert.Throws<InvalidOperationException>(() => Principal(new Claim("client_system", "true")).GetUserInfo());
            // A sub claim without staff_user_type is refused.
            Assert.Throws<InvalidOperationException>(() => Principal(new Claim("sub", StaffUserId.ToString())).GetUserInfo());
            // With neither sub nor client_system the principal is not a user at all, so the result
            // is null.
            Assert.Null(Principal(new Claim("name", "someone")).GetUserInfo());
        }

        [Fact]
        public void GetAuditLogUser_records_the_staff_user_with_the_client_taken_from_a_known_audience()
        {
            var viaAudience = Principal(new Claim("sub", StaffUserId.ToString()), new Claim("aud", "silhouette_mobile"))
                .GetAuditLogUser();
            Assert.Equal(StaffUserId, viaAudience.StaffUserId);
            Assert.Equal("silhouette_mobile", viaAudience.ClientId);

            // "api" is not a known client audience, so no client id is taken from it.
            Assert.Null(Principal(new Claim("sub", StaffUserId.ToString()), new Claim("aud", "api")).GetAuditLogUser().ClientId);

            var systemClient = Principal(new Claim("client_system", "true"), new Claim("client_id", "integration_engine"))
                .GetAuditLogUser();
            Assert.Null(systemClient.StaffUserId);
            Assert.Equal("integration_engine", systemClient.ClientId);

            // A null principal maps to the shared NoUser instance itself.
            Assert.Same(AuditLogUser.NoUser, ((ClaimsPrincipal)null).GetAuditLogUser());
        }
    }
}
