using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Silhouette.Common;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;
using Xunit;

namespace Silhouette.M2.Api.Tests
{
    [Collection(CameraApiCollection.Name)]
    public class PingTests
    {
        private readonly CameraApiServer server;

        public PingTests(CameraApiServer server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so this empties the shared Versions list
            // before every test.
            server.Persistence.Versions.Clear();
        }

        [Fact]
        public void GetPing_AnswersOnceTheBrowserIsConnected()
        {
            // Connected by USB: the camera is refused until the website's page is open.
            Assert.Equal(HttpStatusCode.Unauthorized, server.Http.GetAsync("api/Ping").Result.StatusCode);

            // The browser must join the wired session for the ping to pass. The settings later
            // echo this id as BrowserConnectionId.
            using (HubClient.Browser(server, WiredSessionId.Value))
            {
                var response = server.Http.GetAsync("api/Ping").Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal((int)ApplicationType.Connect, (int)JObject.Parse(response.Content.ReadAsStringAsync().Result)["ApplicationType"]);
            }
        }

        [Fact]
        public void PostPing_ChecksTheCameraInWithItsPatch()
        {
            // Version is "base-patch". The camera on base 20190312104500 gets patch 20200101120000
            // and this entry's hash as its checksum.
            server.Persistence.Versions.Add(new SoftwareVersionDto { DeviceType = DeviceType.M2Camera, Version = "20190312104500-20200101120000", CabName = "patch.cab", FileHash = "abc" });

            using (HubClient.Browser(server, WiredSessionId.Value))
            {
                var response = server.Http.PostAsJsonAsync("api/Ping", new CameraInfoModel { IsConnect = true, BaseVersion = "20190312104500" }).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var settings = response.Content.ReadAsAsync<CameraSettingsModel>().Result;
                Assert.Equal("20190312104500", settings.BaseVersion);
                Assert.Equal("20200101120000", settings.PatchVersion);
                Assert.Equal("abc", settings.Checksum);
                Assert.Equal(WiredSessionId.Value, settings.BrowserConnectionId);
                Assert.NotNull(settings.CameraSettings);
            }
        }

        [Fact]
        public void PostPing_RefusesACameraWhoseBaseHasNoPatch_AndOneWithoutBrowser()
        {
            // The only patch here is for base 20190312104500. The camera reports 20180101000000,
            // so no entry matches.
            server.Persistence.Versions.Add(new SoftwareVersionDto { DeviceType = DeviceType.M2Camera, Version = "20190312104500-20200101120000", CabName = "patch.cab" });
            var camera = new CameraInfoModel { IsConnect = true, BaseVersion = "20180101000000" };

            // Without a browser, the request is refused before its version is looked at.
            Assert.Equal(HttpStatusCode.Unauthorized, server.Http.PostAsJsonAsync("api/Ping", camera).Result.StatusCode);
            using (HubClient.Browser(server, WiredSessionId.Value))
            {
                Assert.Equal(HttpStatusCode.BadRequest, server.Http.PostAsJsonAsync("api/Ping", camera).Result.StatusCode);

                // With no versions at all, the camera is accepted without a patch. BadRequest
                // comes only when patches exist but none fits its base.
                server.Persistence.Versions.Clear();
                var response = server.Http.PostAsJsonAsync("api/Ping", camera).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Null(response.Content.ReadAsAsync<CameraSettingsModel>().Result.PatchVersion);
            }
        }
    }
}
