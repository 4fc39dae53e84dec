/*
 * Reports email statistics for the period between two dates, wrapped in an operation result.
 */
using System;
using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public interface IEmailStatisticsService
{
    IOperationResult<EmailStatisticsDto> GetEmailStatistics(DateTime from, DateTime to);
}
