using System;
using System.Linq;
using System.Text;
using Silhouette.Common;
using Silhouette.License;
using Silhouette.Licensing.DataTypes;
using Xunit;

namespace Silhouette.Licensing.Tests
{
    public class LicenseRequestTests
    {
        private static LicenseRequestData RequestData()
        {
            return new LicenseRequestData
            {
                ProductType = ProductType.SilhouetteConnect,
                DeviceId = LicenseHelper.DeviceId,
                DeviceLabel = "Ward 3",
                ClientCode = "CLIENT-1",
                VersionNumber = "4.20.28.0",
                UdiSeriaNumber = "SN-1",
                UsageMetrics = new[] { new UsageMetric(UsageMetricType.AssessmentsCreated, 4, 2024, 7) }
            };
        }

        [Fact]
        public void A_request_file_carries_the_request_xml_behind_its_hash_and_parses_back()
        {
            // Port 1 is never contacted, because building a request file is done locally.
            var service = new LicenseService("http://127.0.0.1:1/unused.asmx", null);

            var file = service.GenerateLicenseRequestFile(new TestHost(), RequestData());
            var parsed = LicenseRequestFile.Parse(file.LicenseRequestFileData);
            var message = LicenseMessage.Deserialise(parsed.LicenseRequestXml);

            // The layout is exactly HashLength hash bytes followed by the UTF-8 XML, with nothing
            // after it.
            Assert.Equal(LicenseRequestFile.HashLength + Encoding.UTF8.GetByteCount(file.LicenseRequestXml), file.LicenseRequestFileData.Length);
            Assert.Equal(file.LicenseRequestXml, parsed.LicenseRequestXml);
            Assert.Equal("CLIENT-1", message.ClientCode);
            Assert.Equal(LicenseHelper.DeviceId, message.DeviceId);
            Assert.Equal("Ward 3", message.DeviceLabel);
            Assert.Equal(ProductType.SilhouetteConnectValue, message.ProductType);
            Assert.Equal("4.20.28.0", message.SoftwareVersion);
            Assert.Equal("SN-1", message.Serial);
            // The current licence is a trial, so no existing date is sent.
            Assert.Null(message.ExistingDate);
            Assert.Equal(DateTimeKind.Utc, message.RequestDateUtc.Value.Kind);
            // RequestDateUtc is stamped at generation time, in UTC.
            Assert.True(DateTime.UtcNow - message.RequestDateUtc.Value < TimeSpan.FromMinutes(1));
            var metric = message.UsageMetrics.Single();
            Assert.Equal((int)UsageMetricType.AssessmentsCreated, metric.Key);
            // The period is year then two-digit month: 2024 and 7 give "202407".
            Assert.Equal("202407", metric.Period);
        }

        [Fact]
        public void Parse_refuses_a_file_whose_hash_does_not_match_and_takes_plain_xml_without_one()
        {
            var service = new LicenseService("http://127.0.0.1:1/unused.asmx", null);
            var data = service.GenerateLicenseRequestFile(new TestHost(), RequestData()).LicenseRequestFileData;
            var xml = data.Skip(LicenseRequestFile.HashLength).ToArray();

            var altered = (byte[])data.Clone();
            // Flipping one bit three bytes from the end changes the XML, so it no longer matches
            // the stored hash.
            altered[data.Length - 3] ^= 1;

            var ex = Assert.Throws<InvalidOperationException>(() => LicenseRequestFile.Parse(altered));
            Assert.Equal("Hash does not match", ex.Message);
            // The same XML with no hash in front parses as plain text.
            Assert.Equal(Encoding.UTF8.GetString(xml), LicenseRequestFile.Parse(xml).LicenseRequestXml);
            // Data shorter than HashLength is refused with the same exception type.
            Assert.Throws<InvalidOperationException>(() => LicenseRequestFile.Parse(new byte[LicenseRequestFile.HashLength - 1]));
        }
    }
}
