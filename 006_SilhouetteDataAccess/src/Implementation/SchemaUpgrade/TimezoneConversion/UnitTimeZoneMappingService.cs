/*
 * Reads and writes the unit-to-time-zone mappings as an XML file under the data root. Each
 * file-based method builds on a stream overload, so the XML format is shared by one reader
 * (FromXElement) and one writer (ToXElement). Besides loading and saving, it can check for the
 * file, delete it, and check whether every unit id from the database appears in it. The class
 * holds no state except the file path, so each call works against whatever is on disk at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion
{
    public class UnitTimeZoneMappingService
    {
        private const string MappingFilename = "unit-timezone-mappings.xml";
        private const string XmlUnit = "unit";
        private const string XmlTimeZone = "timezone";
        private readonly string mappingFilePath;

        public UnitTimeZoneMappingService(string dataRootDirectory)
        {
            mappingFilePath = Path.Combine(dataRootDirectory, "Settings", MappingFilename);
        }

        public IReadOnlyList<UnitTimeZoneMapping> LoadMappings()
        {
            // FileMode.Open throws when the file is missing, so callers can use MappingFileExists
            // first.
            using (var file = File.Open(mappingFilePath, FileMode.Open, FileAccess.Read))
            {
                return LoadMappings(file);
            }
        }

        public IReadOnlyList<UnitTimeZoneMapping> LoadMappings(Stream source)
        {
            var doc = XDocument.Load(source);
            // Only the direct mapping children of the root element are read; the root's own name
            // is not checked.
            return FromXElement(doc.Root);
        }

        public bool MappingFileExists()
        {
            return File.Exists(mappingFilePath);
        }

        public void SaveMappings(IEnumerable<UnitTimeZoneMapping> mappings)
        {
            // Creates the Settings folder when absent; FileMode.Create then replaces any existing
            // file entirely.
            Directory.CreateDirectory(Path.GetDirectoryName(mappingFilePath));
            using (var file = File.Open(mappingFilePath, FileMode.Create, FileAccess.Write))
            {
                SaveMappings(mappings, file);
            }
        }

        /// <summary>
        /// The null check happens before anything is written, and the destination stream is left
        /// open for the caller to dispose.
        /// </summary>
        public void SaveMappings(IEnumerable<UnitTimeZoneMapping> mappings, Stream destination, SaveOptions saveOptions = SaveOptions.None)
        {
            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }
            var document = new XDocument(
                ToXElement(mappings));
            document.Save(destination, saveOptions);
        }

        public bool IsMappingFileComplete(IEnumerable<Guid> unitsIdDatabase)
        {
            // Reads the file from disk on every call and throws if it is missing. Extra units in
            // the file are ignored: database {A, B} with file {A} leaves B after Except, giving
            // false, while an empty database list gives true.
            var unitsInFile = LoadMappings().Select(map => map.UnitId).ToArray();
            return !unitsIdDatabase.Except(unitsInFile).Any();
        }

        public void DeleteMappingFileIfExists()
        {
            if (!MappingFileExists())
            {
                return;
            }

            File.Delete(mappingFilePath);
        }

        private static IReadOnlyList<UnitTimeZoneMapping> FromXElement(XElement mappings)
        {
            // A missing unit or timezone child aborts the whole load with an ApplicationException,
            // and unit text that is not a Guid makes the Guid constructor throw.
            string GetElementValue(XElement element, string name)
            {
                var valueElement = element.Element(name);
                if (valueElement == null)
                {
                    throw new ApplicationException("Unable to find required element: '" + name + "'");
                }
                return valueElement.Value;
            }

            var result = new List<UnitTimeZoneMapping>();

            // Duplicate unit ids are kept in the list here, but AssessmentTimeZoneConverter's
            // ToDictionary throws on them.
            foreach (var mapping in mappings.Elements("mapping"))
            {
                result.Add(new UnitTimeZoneMapping(
                    new Guid(GetElementValue(mapping, XmlUnit)),
                    GetElementValue(mapping, XmlTimeZone)
                ));
            }

            return result;
        }

        private static XElement ToXElement(IEnumerable<UnitTimeZoneMapping> mappings)
        {
            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }
            // Writes <mappings><mapping><unit/><timezone/></mapping>…</mappings>, the exact shape
            // FromXElement reads back, with each Guid written as text that the Guid constructor
            // parses.
            return new XElement("mappings",
                from mapping in mappings
                select new XElement("mapping",
                    new XElement(XmlUnit, mapping.UnitId),
                    new XElement(XmlTimeZone, mapping.TimeZone)));
        }
    }
}
