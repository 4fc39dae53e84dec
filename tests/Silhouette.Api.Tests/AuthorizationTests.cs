/*
 * Sends requests to the shared test API server and checks where each one is stopped. Failed
 * authentication gives 401, a missing scope or missing access gives 403, and input checks give
 * 400. The strings given to ApiServer.Request after the path describe the caller, and a request
 * with none of them is anonymous.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The collection shares one ApiServer instance among its test classes, and xUnit hands it in
    /// through the constructor.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class AuthorizationTests
    {
        private const string PasswordReset = "v4.0/sendemail/passwordreset";
        private const string StaffUser = "sub=6f1c2a4e-2b7d-4c55-9d7e-0c1f6b1a7e21";

        private const string WoundBaselines = "v4.0/wound-baseline";

        private readonly ApiServer api;

        public AuthorizationTests(ApiServer api)
        {
            this.api = api;
        }

        [Fact]
        public async Task An_anonymous_call_is_refused_with_401()
        {
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Post, PasswordReset));

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task A_signed_in_caller_without_the_scope_is_refused_with_403()
        {
            // The caller is signed in but holds the api scope instead of send_email. It therefore
            // passes authentication and fails the scope check.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Post, PasswordReset, StaffUser, "scope=api"));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        [Fact]
        public async Task A_caller_with_the_scope_reaches_the_action()
        {
            // The action itself answers a request without a body with 400.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Post, PasswordReset, StaffUser, "scope=send_email"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task A_resource_is_not_given_to_an_anonymous_caller()
        {
            // A fresh, well-formed guid is used, so the 401 comes from the missing caller and not
            // from the id.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, WoundBaselines + "?patientId=" + System.Guid.NewGuid()));

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task A_malformed_resource_id_is_refused_with_400()
        {
            // The caller is signed in, so the 400 and its message show that the patient id is
            // checked as a guid and "patient-7" fails that check.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, WoundBaselines + "?patientId=patient-7", StaffUser));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("A resource identifier must be provided and be a valid guid", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Measurement_data_of_a_wound_is_refused_to_a_caller_without_access_to_it()
        {
            // The caller carries only a client id and the wound id is fresh, so the caller cannot
            // have access to that wound's data.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, "v4.0/measurementdata/" + System.Guid.NewGuid(), "client_id=kiosk"));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }
    }
}
