using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    /// <summary>
    /// Reads the patient identifier mapping file that an administrator supplies before a database with several
    /// patient identifier types is upgraded to 17.4. Laid out like the unit time zone mapping file:
    /// &lt;mapping&gt;&lt;id&gt;...&lt;/id&gt;&lt;label&gt;...&lt;/label&gt;&lt;/mapping&gt; in Settings under the data root.
    /// </summary>
    public class PatientIdentifierUpgradeService
    {
        private const string MappingFilename = "patient-identifier-mapping.xml";
        private const string XmlId = "id";
        private const string XmlLabel = "label";
        private readonly string mappingFilePath;

        public PatientIdentifierUpgradeService(string dataRootDirectory)
        {
            // The file lives under Settings in the data root, beside the unit time zone mappings.
            mappingFilePath = Path.Combine(dataRootDirectory, "Settings", MappingFilename);
        }

        public bool MappingFileExists()
        {
            return File.Exists(mappingFilePath);
        }

        /// <summary>
        /// Throws FileNotFoundException when the file is missing; call MappingFileExists first.
        /// </summary>
        public PatientIdentifierMapping LoadMapping()
        {
            using (var file = File.Open(mappingFilePath, FileMode.Open, FileAccess.Read))
            {
                var mapping = XDocument.Load(file).Root;
                var id = mapping?.Element(XmlId);
                if (id == null)
                {
                    throw new ApplicationException("Unable to find required element: '" + XmlId + "'");
                }

                return new PatientIdentifierMapping(new Guid(id.Value), mapping.Element(XmlLabel)?.Value);
            }
        }

        /// <summary>
        /// True when the file names one of the database's live patient identifier types.
        /// </summary>
        public bool IsMappingFileComplete(IEnumerable<Guid> patientIdentifierTypeIds)
        {
            PatientIdentifierMapping mapping;
            try
            {
                mapping = LoadMapping();
            }
            catch (Exception ex) when (ex is ApplicationException || ex is FormatException || ex is System.Xml.XmlException)
            {
                return false;
            }

            return patientIdentifierTypeIds.Contains(mapping.Id);
        }

        public void DeleteMappingFileIfExists()
        {
            if (!MappingFileExists())
            {
                return;
            }

            File.Delete(mappingFilePath);
        }
    }
}
