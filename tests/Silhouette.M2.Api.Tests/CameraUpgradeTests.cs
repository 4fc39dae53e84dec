using System;
using System.IO;
using System.Net;
using Silhouette.Common;
using Silhouette.M2.Api.Dtos;
using Xunit;

namespace Silhouette.M2.Api.Tests
{
    [Collection(CameraApiCollection.Name)]
    public class CameraUpgradeTests
    {
        private readonly CameraApiServer server;

        public CameraUpgradeTests(CameraApiServer server)
        {
            this.server = server;
            // xUnit builds a new instance per test while the server is shared, so each test starts
            // with no versions listed.
            server.Persistence.Versions.Clear();
        }

        [Fact]
        public void Get_DownloadsTheLatestPatchOfTheCamerasBase()
        {
            // A unique cab name keeps files from other tests and runs from being served.
            var cabName = Guid.NewGuid() + ".cab";
            var firmware = new byte[] { 1, 2, 3, 4, 5 };
            File.WriteAllBytes(server.Persistence.GetCabInstallPath(cabName), firmware);
            // The version string is base then patch. The base part matches the baseImageVersion in
            // the query.
            server.Persistence.Versions.Add(new SoftwareVersionDto { DeviceType = DeviceType.M2Camera, Version = "20190312104500-20200101120000", CabName = cabName });

            var response = server.Http.GetAsync("api/CameraUpgrade?baseImageVersion=20190312104500").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/octet-stream", response.Content.Headers.ContentType.MediaType);
            Assert.Equal(firmware, response.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void Get_FailsWithoutAPatchOrWithoutItsFile()
        {
            // No version is listed yet, so the request fails.
            Assert.Equal(HttpStatusCode.InternalServerError, server.Http.GetAsync("api/CameraUpgrade?baseImageVersion=20190312104500").Result.StatusCode);

            server.Persistence.Versions.Add(new SoftwareVersionDto { DeviceType = DeviceType.M2Camera, Version = "20190312104500-20200101120000", CabName = Guid.NewGuid() + ".cab" });
            // Now the version is listed but its cab file was never written, and the request fails
            // the same way.
            Assert.Equal(HttpStatusCode.InternalServerError, server.Http.GetAsync("api/CameraUpgrade?baseImageVersion=20190312104500").Result.StatusCode);
        }
    }
}
