using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using Silhouette.Api.AssessmentType;
using Silhouette.DataAccess.DataTypes;
using Xunit;
using AssessmentTypeDomain = Silhouette.DataAccess.Domain.AssessmentType;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// An assessment type archive the test makes (assessmentType.xml in a zip) is read and checked
    /// by the API's importer, as the program's container builds it, before anything is written.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class AssessmentTypeImportTests
    {
        private readonly ApiServer api;

        public AssessmentTypeImportTests(ApiServer api)
        {
            this.api = api;
            LicenseTests.RegisterProgramLicensing(api);
        }

        [Fact]
        public void A_wound_assessment_without_the_wound_state_set_is_refused_before_anything_is_written()
        {
            // A wound assessment whose only set is "Observations". Empty arrays rather than null
            // keep the other lists present in the serialized XML.
            var dto = new AssessmentTypeImportDto
            {
                AssessmentTypeId = Guid.NewGuid(),
                Name = "Wound review",
                Type = AssessmentTypeDomain.Type.WoundAssessment,
                AttributeSets = new[]
                {
                    new AttributeSetImportDto
                    {
                        AttributeSetKey = Guid.NewGuid(),
                        Name = "Observations",
                        AttributeTypes = new[] { new AttributeTypeImportDto { AttributeTypeKey = Guid.NewGuid(), Name = "Odour", DataType = AttributeTypeDataType.Text } },
                        Validations = new AttributeSetValidationImportDto[0]
                    }
                },
                TimelineSummaries = new TimelineSummaryImportDto[0],
                AssessmentActions = new AssessmentActionImportDto[0]
            };

            // As for a request, the importer is resolved inside a scope.
            using (Castle.MicroKernel.Lifestyle.LifestyleExtensions.BeginScope(api.Container))
            {
                var importer = api.Container.Resolve<IAssessmentTypeImportExport>();

                var error = Assert.Throws<ValidationException>(() => importer.Import(Archive(dto), false));

                Assert.Equal("Wound assessments must contain the wound state set", error.Message);
            }
        }

        private static Stream Archive(AssessmentTypeImportDto dto)
        {
            var zip = new MemoryStream();
            // leaveOpen keeps the MemoryStream open when the archive is disposed. The usings close
            // the entry writer first, then the archive, which writes the zip out.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = new StreamWriter(archive.CreateEntry("assessmentType.xml").Open()))
            {
                new XmlSerializer(typeof(AssessmentTypeImportDto)).Serialize(entry, dto);
            }

            // Rewound so the importer reads the archive from its start.
            zip.Position = 0;
            return zip;
        }
    }
}
