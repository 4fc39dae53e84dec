using System;
using Newtonsoft.Json.Linq;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Models;
using Xunit;

namespace Silhouette.M2.Api.Tests
{
    /// <summary>A camera on StarHub ("WirelessStarHub") and a browser on WebsiteHub ("central") in one session.</summary>
    [Collection(CameraApiCollection.Name)]
    public class PairingTests
    {
        /// <summary>
        /// The fixture is shared by the whole collection, so persistence and hub state carry over
        /// between tests. Each test uses its own session id and serial so that one test's pairing
        /// never reaches another's.
        /// </summary>
        private readonly CameraApiServer server;

        public PairingTests(CameraApiServer server)
        {
            this.server = server;
        }

        [Fact]
        public void CameraAndBrowser_Pair()
        {
            using (var camera = HubClient.Camera(server, "session-1", "SER-1"))
            {
                // No browser yet: the camera is told it is not paired.
                Assert.Equal("SER-1", (string)camera.Next("CameraUnpaired")[0]);

                // The camera joins before any browser, so pairing waits for its answer to the
                // check instead of happening on connect.
                using (var browser = HubClient.Browser(server, "session-1"))
                {
                    // The browser's arrival asks the session's camera to check in, and its answer pairs them.
                    camera.Next("PairedCameraCheck");
                    // The browser gets cameraPaired only after this call; calling
                    // Next("cameraPaired") without it would block.
                    camera.Proxy.Invoke("CameraPaired").Wait();

                    var paired = browser.Next("cameraPaired")[0];
                    Assert.Equal("SER-1", (string)paired["CameraSerial"]);
                    Assert.Equal("2", (string)paired["CameraModel"]);
                    // The camera connects over loopback, so its address is the IPv6 loopback.
                    Assert.Equal("::1", (string)paired["AllocatedIp"]);
                }
            }

            // The camera is recorded by SaveCameraIfNotExists once it pairs, and the record
            // outlives both connections.
            Assert.Contains("SER-1", server.Persistence.Cameras);
        }

        [Fact]
        public void Browser_CommandsAndUnpairsTheCamera()
        {
            // The browser is already in the session when the camera joins, so cameraPaired arrives
            // without a PairedCameraCheck round trip.
            using (var browser = HubClient.Browser(server, "session-2"))
            using (var camera = HubClient.Camera(server, "session-2", "SER-2"))
            {
                Assert.Equal("SER-2", (string)browser.Next("cameraPaired")[0]["CameraSerial"]);

                browser.Proxy.Invoke("CameraCommand", CameraCommand.Capture, new { Exposure = 5 }).Wait();
                var command = camera.Next("CameraCommand");
                Assert.Equal((int)CameraCommand.Capture, (int)command[0]);
                // The options reach the camera as a JSON string in the second argument, not as an
                // object.
                Assert.Equal(5, (int)JObject.Parse((string)command[1])["Exposure"]);

                browser.Proxy.Invoke("UnpairCamera", "SER-2").Wait();
                Assert.Equal("SER-2", (string)camera.Next("CameraUnpaired")[0]);
            }
        }

        [Fact]
        public void Browser_StateReachesTheCamera_OnlyForASignedInUser()
        {
            var staff = Guid.NewGuid();
            var patient = Guid.NewGuid();
            // The patient must be known to persistence, or the StarState would carry no Patient.
            server.Persistence.Patients[patient] = new PatientDto();
            var state = new ClientStateDto { PatientId = patient, Mode = ApplicationMode.Locked, Muted = true, TimeStamp = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc) };

            using (var camera = HubClient.Camera(server, "session-3", "SER-3"))
            {
                // No staff id goes in the query string, so QueryStringUser returns null and the
                // state is dropped.
                using (var anonymous = HubClient.Browser(server, "session-3"))
                {
                    anonymous.Proxy.Invoke("UpdateState", state).Wait();
                    Assert.False(camera.Receives("UpdateState"));
                }

                // This staff id goes into the "staff" query value, and the camera receives it as
                // StaffUserId.
                using (var browser = HubClient.Browser(server, "session-3", staff))
                {
                    browser.Proxy.Invoke("UpdateState", state).Wait();
                    var starState = camera.Next("UpdateState")[0].ToObject<StarState>();
                    Assert.Equal(staff, starState.StaffUserId);
                    Assert.Equal(ApplicationMode.Locked, starState.Mode);
                    Assert.True(starState.Muted);
                    Assert.NotNull(starState.Patient);
                }
            }
        }

        [Fact]
        public void Disconnects_AreTold_ToTheOtherSide()
        {
            using (var browser = HubClient.Browser(server, "session-4"))
            {
                using (var camera = HubClient.Camera(server, "session-4", "SER-4"))
                {
                    browser.Next("cameraPaired");
                    camera.Proxy.Invoke("CameraShutdown").Wait();
                    Assert.Equal("SER-4", (string)browser.Next("cameraDisconnected")[0]);
                }
            }

            using (var camera = HubClient.Camera(server, "session-5", "SER-5"))
            {
                // Not in a using block: it is disposed while the camera is still connected, so the
                // camera can observe the unpair.
                var browser = HubClient.Browser(server, "session-5");
                camera.Next("PairedCameraCheck");
                browser.Dispose();
                // Connected by USB, the browser leaving unpairs the camera at once.
                Assert.Equal(string.Empty, (string)camera.Next("CameraUnpaired")[0]);
            }
        }
    }
}
