using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Silhouette.M2.Api.SignalR;
using Xunit;

namespace Silhouette.M2.Api.Tests
{
    [Collection(CameraApiCollection.Name)]
    public class SdrUploadTests
    {
        private readonly CameraApiServer server;

        public SdrUploadTests(CameraApiServer server)
        {
            this.server = server;
        }

        private HttpResponseMessage Upload(Guid sdrId, Guid staffUserId)
        {
            // The headers the scanner's Star1CentralNetwork sends.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/sdr") { Content = new ByteArrayContent(new byte[] { 7, 7, 7 }) };
            request.Headers.Add("ImageType", "sdr");
            // The date is written as year/month/day hours:minutes:seconds and comes back as
            // 2024-05-06 07:08:09.
            request.Headers.Add("CreationDate", "2024/05/06 07:08:09");
            // The file name carries the image id, which becomes the saved SdrId.
            request.Headers.Add("FileName", sdrId.ToString());
            request.Headers.Add("StaffUserId", staffUserId.ToString());
            return server.Http.SendAsync(request).Result;
        }

        [Fact]
        public void Upload_SavesTheImageAndTellsTheBrowsers()
        {
            var staff = Guid.NewGuid();
            // The staff user must exist in persistence. An unknown id is refused, as the last
            // assertion of the next test shows.
            server.Persistence.StaffUsers.Add(staff);
            var sdrId = Guid.NewGuid();

            using (var browser = HubClient.Browser(server, "sdr-session"))
            {
                Assert.Equal(HttpStatusCode.OK, Upload(sdrId, staff).StatusCode);

                var image = browser.Next("notifyImageCapture")[0];
                Assert.Equal(sdrId, (Guid)image["Id"]);
                Assert.Equal(staff, (Guid)image["StaffUserId"]);
            }

            var saved = server.Persistence.SavedImages.Single(i => i.SdrId == sdrId);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), saved.CreationDate);
        }

        [Fact]
        public void Upload_OfAKnownImageIsAcceptedWithoutSaving_AndBadHeadersAreRefused()
        {
            var staff = Guid.NewGuid();
            server.Persistence.StaffUsers.Add(staff);
            var sdrId = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.OK, Upload(sdrId, staff).StatusCode);

            // A repeat of a known id still answers OK, but DoesImageExistInDatabase keeps it from
            // being saved twice.
            Assert.Equal(HttpStatusCode.OK, Upload(sdrId, staff).StatusCode);
            Assert.Single(server.Persistence.SavedImages.Where(i => i.SdrId == sdrId));

            // A fresh staff id that persistence has never seen is refused with BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, Upload(Guid.NewGuid(), Guid.NewGuid()).StatusCode);
        }
    }
}
