/*
 * Converts assessment type versions into the list of export types offered to clients, one DTO per
 * version in input order. A version of the wound-state assessment type is marked as a Wound
 * export, and every other version is marked as an Assessment export.
 */
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportTypeDto
    {
        public int DefinitionVersion { get; set; }

        public System.Guid AssessmentTypeId { get; set; }

        public string Name { get; set; }

        public ClinicalExportType Type { get; set; }

        public static IList<ClinicalExportTypeDto> Map(IReadOnlyList<AssessmentTypeVersion> assessmentTypeVersions)
        {
            var result = new List<ClinicalExportTypeDto>();

            // Both null and empty input give an empty list rather than null.
            if (assessmentTypeVersions == null || !assessmentTypeVersions.Any())
                return result;

            foreach (var item in assessmentTypeVersions)
            {
                result.Add(new ClinicalExportTypeDto
                {
                    AssessmentTypeId = item.AssessmentTypeId,
                    DefinitionVersion = item.DefinitionVersion,
                    Name = item.Name,
                    Type = item.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId
                        ? ClinicalExportType.Wound
                        : ClinicalExportType.Assessment
                });
            }

            return result;
        }
    }
}
