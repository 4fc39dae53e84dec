/*
 * Imports assessment actions from file content and exports one assessment type's actions. The
 * export returns a pair: action import DTOs and template contents.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.AssessmentType;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

public interface IAssessmentActionImportExport
{
    void Import(AssessmentTypeImportExportFileContent content);

    (
        IReadOnlyList<AssessmentActionImportDto> actions,
        IReadOnlyList<AssessmentTypeImportExportFileContent.TemplateContent> templates
    ) Export(Guid assessmentTypeId);
}
