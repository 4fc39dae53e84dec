using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Silhouette.Api.Config;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportCsvWriterFactory : IClinicalExportCsvWriterFactory
    {
        private readonly IFactory factory;
        private readonly IApplicationSettings applicationSettings;

        public ClinicalExportCsvWriterFactory(
            IFactory factory,
            IApplicationSettings applicationSettings)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        /// <summary>
        /// Creates the file in the configured export directory; an existing file with the same name
        /// is overwritten.
        /// </summary>
        public IWriter Create(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name is required", nameof(fileName));
            }

            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                // Set every string value to be wrapped in quotes. This is required due to the way Excel reads CSVs
                // Some of the Patient Details columns (like Notes) are inferred to be numbers by Excel and are not escaped by quotes
                // Once a CSV is opened and saved in Excel, it stops quoting any text in those columns which is then unreadable when Silhouette tries to import it
                // Setting the quotes around every string ensures that Excel does not affect the readability of the file
                ShouldQuote = args => true
            };

            // The file name is joined to the directory as given, so a rooted name replaces the
            // directory part.
            var pathToFile = Path.Combine(this.GetExportDirectory().FullName, fileName);
            var streamWriter = File.CreateText(pathToFile);

            return this.factory.CreateWriter(streamWriter, config);
        }

        /// <summary>
        /// Creates the directory when it is absent, so the first export works on a fresh install.
        /// </summary>
        private DirectoryInfo GetExportDirectory()
        {
            var pathToDirectory = this.applicationSettings.GetClinicalExportDirectory();

            if (string.IsNullOrEmpty(pathToDirectory))
            {
                throw new InvalidOperationException("The export directory has not been configured");
            }

            return Directory.CreateDirectory(pathToDirectory);
        }
    }
}
