using System.IO;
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
        private readonly ApiServer api;
        private readonly string settingsFile;

        public OrganisationSettingsTests(ApiServer api)
        {
            this.api = api;
            settingsFile = Path.Combine(api.DataDirectory, "OrganisationSettings.xml");
            OrganisationSettings.SettingsFilePath = settingsFile;
        }

        [Fact]
        public void An_update_is_saved_to_the_settings_file_and_read_back()
        {
            var service = api.Container.Resolve<IOrganizationSettingsService>();
            var settings = service.Get().Result;
            settings.ShowArea = false;
            settings.KeepDailyBackupsForDays = 9;
            settings.SupportText = "Ring the clinical lead.";

            var result = service.Update(settings);

            Assert.Equal(OperationStatus.Success, result.Status);
            var saved = XDocument.Load(settingsFile).Root;
            Assert.Equal("false", saved.Element("ShowArea").Value);
            Assert.Equal("9", saved.Element("KeepDailyBackupsForDays").Value);
            Assert.Equal("Ring the clinical lead.", File.ReadAllText(Path.Combine(api.DataDirectory, "SupportStatement.txt")));
            OrganisationSettings.Reload();
            Assert.False(api.Container.Resolve<IOrganizationSettingsService>().Get().Result.ShowArea);
        }

        [Fact]
        public void A_value_out_of_range_is_refused_and_nothing_is_saved()
        {
            File.Delete(settingsFile);
            var service = api.Container.Resolve<IOrganizationSettingsService>();
            var settings = service.Get().Result;
            settings.KeepDailyBackupsForDays = 0;

            var result = service.Update(settings);

            Assert.Equal(OperationStatus.ValidationError, result.Status);
            Assert.Equal("KeepDailyBackupsForDays", result.Errors.Single().Field);
            Assert.False(File.Exists(settingsFile));
        }
    }
}
