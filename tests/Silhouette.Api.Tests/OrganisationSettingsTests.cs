using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Xml.Linq;
using Silhouette.Api.Admin.OrganizationSettings;
using Silhouette.Common.OperationHandling;
using Silhouette.Shared.Settings;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The organisation settings service as the container builds it: the settings live in an XML
    /// file and the support statement in a text file.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class OrganisationSettingsTests
    {
        private const string StaffUser = "sub=6f1c2a4e-2b7d-4c55-9d7e-0c1f6b1a7e21";

        private readonly ApiServer api;
        private readonly string settingsFile;

        public OrganisationSettingsTests(ApiServer api)
        {
            this.api = api;
            // The settings path is static, so each instance points it at the shared server's data
            // directory.
            settingsFile = Path.Combine(api.DataDirectory, "OrganisationSettings.xml");
            OrganisationSettings.SettingsFilePath = settingsFile;
        }

        [Fact]
        public async Task An_update_through_the_API_is_saved_to_the_settings_file_and_read_back()
        {
            // Reading needs only a signed-in user. The PUT below also needs OrganizationRights.
            var get = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, "v4.0/organizationsettings", StaffUser));
            Assert.Equal(HttpStatusCode.OK, get.StatusCode);
            var settings = JObject.Parse(await get.Content.ReadAsStringAsync());
            // Names are matched without regard to case, since the JSON may use camel case.
            Set(settings, "ShowArea", false);
            Set(settings, "KeepDailyBackupsForDays", 9);
            Set(settings, "SupportText", "Ring the clinical lead.");

            var put = ApiServer.Request(HttpMethod.Put, "v4.0/organizationsettings", StaffUser, "OrganizationRights=-1");
            put.Content = new StringContent(settings.ToString(), Encoding.UTF8, "application/json");
            var response = await api.Http.SendAsync(put);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var saved = XDocument.Load(settingsFile).Root;
            Assert.Equal("false", saved.Element("ShowArea").Value);
            Assert.Equal("9", saved.Element("KeepDailyBackupsForDays").Value);
            // The support text is saved to its own text file, not to the XML.
            Assert.Equal("Ring the clinical lead.", File.ReadAllText(Path.Combine(api.DataDirectory, "SupportStatement.txt")));
            // Reloaded so the service reads the settings file just written.
            OrganisationSettings.Reload();
            Assert.False(api.Container.Resolve<IOrganizationSettingsService>().Get().Result.ShowArea);
        }

        private static void Set(JObject settings, string name, JToken value)
        {
            // Single fails if the name is missing or appears twice.
            var property = settings.Properties().Single(p => string.Equals(p.Name, name, System.StringComparison.OrdinalIgnoreCase));
            property.Value = value;
        }

        [Fact]
        public void A_value_out_of_range_is_refused_and_nothing_is_saved()
        {
            // With the file gone, its absence afterwards shows the refused update wrote nothing.
            File.Delete(settingsFile);
            var service = api.Container.Resolve<IOrganizationSettingsService>();
            var settings = service.Get().Result;
            // 0 is outside the allowed range.
            settings.KeepDailyBackupsForDays = 0;

            var result = service.Update(settings);

            Assert.Equal(OperationStatus.ValidationError, result.Status);
            // Exactly one error, naming the bad field.
            Assert.Equal("KeepDailyBackupsForDays", result.Errors.Single().Field);
            Assert.False(File.Exists(settingsFile));
        }
    }
}
