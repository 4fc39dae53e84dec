/*
 * Carries one assessment type's import/export payload: the import DTO, the report template bytes,
 * and named email templates that each hold raw byte content.
 */
using System.Collections.Generic;

namespace Silhouette.Api.AssessmentType
{
    public sealed class AssessmentTypeImportExportFileContent
    {
        public AssessmentTypeImportDto AssessmentTypeImportDto { get; set; }
        public byte[] ReportTemplate { get; set; }
        public IReadOnlyList<TemplateContent> EmailTemplates { get; set; }

        public sealed class TemplateContent
        {
            public string Name { get; set; }
            public byte[] Content { get; set; }
        }
    }
}
