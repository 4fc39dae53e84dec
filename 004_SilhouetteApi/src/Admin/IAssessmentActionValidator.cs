using System;
using System.Collections.Generic;
using PDTStudio.Shared.ReportExpressionEngine.Models;
using PDTStudio.Shared.ReportExpressionEngine.Parsing;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Email.Template.Validation;
using Silhouette.Reports.Templating;
using Silhouette.Shared;

namespace Silhouette.Api.Admin;

public interface IAssessmentActionValidator
{
    IReadOnlyList<OperationError> CanCreate(AssessmentActionDto dto);
    IReadOnlyList<OperationError> CanUpdate(AssessmentActionDto dto, bool undelete = false);
    IReadOnlyList<OperationError> CanDelete(Guid id);
}
