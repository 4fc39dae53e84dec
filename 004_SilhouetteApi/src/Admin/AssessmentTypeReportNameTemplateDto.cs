/*
 * Carries the report name template for one definition version of an assessment type.
 */
using System;

namespace Silhouette.Api.Admin
{
    public class AssessmentTypeReportNameTemplateDto
    {
        public int DefinitionVersion { get; set; }
        public Guid AssessmentTypeId { get; set; }
        public string ReportNameTemplate { get; set; }
    }
}
