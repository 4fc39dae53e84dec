/*
 * Pages through the view log entries of one patient, optionally narrowed to one activity type.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Admin.ViewLog;

public interface IViewLogService
{
    IOperationResult<IList<ViewLogDto>> Get(Guid patientId, int page, int pageSize, ViewLogActivityType? activityType = null);
}
