/*
 * Validates an assessment action condition and a report name template, each returning an operation
 * result.
 */
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin;

public interface IAssessmentActionConditionService
{
    IOperationResult ValidateCondition(AssessmentActionCondition dto);
    IOperationResult ValidateReportNameTemplate(AssessmentTypeReportNameTemplateDto dto);
}
