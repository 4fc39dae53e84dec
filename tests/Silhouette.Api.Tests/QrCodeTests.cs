using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Silhouette.Common.Crypto;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The camera set-up QR codes that need no database: each is the action's number and its
    /// values, tab separated, encrypted with the program's key.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class QrCodeTests
    {
        /// <summary>
        /// The fixture is shared by every class in ApiCollection, so its server and HttpClient
        /// outlive this test class.
        /// </summary>
        private readonly ApiServer api;

        public QrCodeTests(ApiServer api)
        {
            this.api = api;
        }

        [Fact]
        public async Task The_dhcp_code_carries_the_addresses_it_was_asked_for()
        {
            // The values come back in the order computerIp, cameraIp, subnetMask, after action 1,
            // whatever order the query string uses.
            Assert.Equal("1\t192.168.5.1\t192.168.5.20\t255.255.255.0", await Decrypted("v4.0/qrcode/dhcp?computerIp=192.168.5.1&cameraIp=192.168.5.20&subnetMask=255.255.255.0"));
        }

        [Fact]
        public async Task The_codes_without_values_carry_only_their_action()
        {
            Assert.Equal("2", await Decrypted("v4.0/qrcode/macAddress"));
            Assert.Equal("3", await Decrypted("v4.0/qrcode/ssid"));
            Assert.Equal("4", await Decrypted("v4.0/qrcode/airplanemode"));
        }

        /// <summary>
        /// The body is a JSON string literal, so it is deserialized to strip the quotes before it
        /// is decrypted with the default key's Crypt half.
        /// </summary>
        private async Task<string> Decrypted(string uri)
        {
            var response = await api.Http.GetAsync(uri);
            var body = await response.Content.ReadAsStringAsync();
            // The body is passed as the failure message so a server error shows its text instead
            // of a bare status.
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            return AESNoAuthentication.SimpleDecrypt(JsonConvert.DeserializeObject<string>(body), AESThenHMACEncryptionKey.Default.Crypt);
        }
    }
}
