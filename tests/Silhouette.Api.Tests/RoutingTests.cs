using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Silhouette.Api.Tests
{
    [Collection(ApiCollection.Name)]
    public class RoutingTests
    {
        private readonly ApiServer api;

        public RoutingTests(ApiServer api)
        {
            this.api = api;
        }

        [Fact]
        public async Task Ping_answers_anonymous_callers_on_version_4_without_caching()
        {
            var response = await api.Http.GetAsync("v4.0/ping");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Both flags are checked because ping must reach the server on every call and never be
            // served from a cache.
            Assert.True(response.Headers.CacheControl.NoCache);
            Assert.True(response.Headers.CacheControl.NoStore);
        }

        [Fact]
        public async Task An_unsupported_version_is_refused_and_the_supported_ones_are_listed()
        {
            // Version 3.0 gets 400 rather than 404, and the response header lists 4.0 as the only
            // version offered.
            var response = await api.Http.GetAsync("v3.0/ping");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("4.0", response.Headers.GetValues("api-supported-versions").Single());
        }

        [Fact]
        public async Task Client_configuration_is_unversioned_and_anonymous()
        {
            // This route has no "v4.0/" prefix and the client sends no credentials.
            var response = await api.Http.GetAsync("clientconfiguration");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Both property casings are tried so the test holds whichever naming the JSON
            // serializer applies.
            Assert.Equal(ApiServer.OpenIdConnectAuthority, (string)body["OpenIdConnectAuthority"] ?? (string)body["openIdConnectAuthority"]);
            // ApiSupportedVersions must be an array whose first entry is "4.0".
            Assert.Equal("4.0", (string)(body["ApiSupportedVersions"] ?? body["apiSupportedVersions"])[0]);
        }
    }
}
