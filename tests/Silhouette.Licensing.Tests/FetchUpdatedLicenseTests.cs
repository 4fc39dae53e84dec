using Xunit;

namespace Silhouette.Licensing.Tests
{
    public class FetchUpdatedLicenseTests
    {
        [Fact]
        public void The_refusing_licence_server_leaves_the_licence_as_it_is_and_its_message_is_kept()
        {
            using (var server = new RefusingLicenseServer())
            {
                var host = new TestHost();
                var service = new LicenseService(server.Url, null);

                // The server's error code is mapped to ClientNotFound and its message is kept in
                // ErrorMessage. UpdateLicense is never called.
                var result = service.FetchUpdatedLicense(host, new LicenseRequestData { ClientCode = "CLIENT-1", DeviceId = "DEVICE-1" });

                Assert.Equal(LicenseRequestResult.ClientNotFound, result);
                Assert.Equal(RefusingLicenseServer.RefusalMessage, service.ErrorMessage);
                // The SOAPAction header may arrive quoted, so the quotes are trimmed before
                // comparing.
                Assert.Equal("http://galtetec.com/2/GenerateLicense", server.LastSoapAction.Trim('"'));
                Assert.Contains("CLIENT-1", server.LastRequest);
                Assert.DoesNotContain("UpdateLicense", host.Calls);
                // TaskStopped is the last progress call even when the request is refused.
                Assert.Equal("TaskStopped", host.Calls[host.Calls.Count - 1]);
            }
        }

        [Fact]
        public void No_server_listening_gives_a_request_error_with_the_communication_message()
        {
            var host = new TestHost();
            // FreePort's listener has already been stopped, so nothing answers on this port and
            // the connection is refused.
            var service = new LicenseService(string.Format("http://127.0.0.1:{0}/licensing/SilhouetteConnectLicenseService.asmx", RefusingLicenseServer.FreePort()), null);

            var result = service.FetchUpdatedLicense(host, new LicenseRequestData { ClientCode = "CLIENT-1" });

            Assert.Equal(LicenseRequestResult.RequestError, result);
            Assert.StartsWith("An error occurred when contacting the licensing server.", service.ErrorMessage);
            Assert.Equal("TaskStopped", host.Calls[host.Calls.Count - 1]);
        }
    }
}
