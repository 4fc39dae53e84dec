/*
 * Reads one page of view logs for a patient and maps each entry to a ViewLogDto. page and pageSize
 * are turned into a fetch size and an offset by PaginationHelper before the repository query. An
 * empty page is reported as EntityNotFound rather than an empty list. Mapping calls the repository
 * once more for each entry to fetch its patient ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin.ViewLog
{
    public class ViewLogService : IViewLogService
    {
        private readonly IViewLogRepository viewLogRepository;

        public ViewLogService(IViewLogRepository viewLogRepository)
        {
            // The name passed to the exception is a literal string, not nameof.
            this.viewLogRepository = viewLogRepository ?? throw new ArgumentNullException("ViewLogRepository");
        }

        public IOperationResult<IList<ViewLogDto>> Get(Guid patientId, int page, int pageSize, ViewLogActivityType? activityType)
        {
            var offset = PaginationHelper.GetFetchOffSet(page, pageSize);

            var viewLogs = this.viewLogRepository.Get(patientId, offset.Fetch, offset.Offset, activityType);

            // A page past the last entry also comes back empty, so it gets the same EntityNotFound
            // error as a patient with no logs.
            if (!viewLogs.Any())
            {
                return OperationResult<IList<ViewLogDto>>.Error(OperationStatus.EntityNotFound, $"No view logs for patient '{patientId}'");
            }

            // Each entry's Map makes its own GetPatientIds call, so a page of N logs adds N
            // repository queries.
            var mappedViewLogs = viewLogs.Select(Map).ToList();

            return OperationResult<IList<ViewLogDto>>.Ok(mappedViewLogs);
        }

        /// <summary>
        /// Map the ViewLog into a ViewLogDto with the application view model
        /// </summary>
        /// <param name="viewLog">The ViewLog to map</param>
        /// <returns>The ViewLog with mapped values</returns>
        private ViewLogDto Map(DataAccess.Domain.ViewLog viewLog)
        {
            // viewedDate is read as UTC and turned into an Instant. ActivityType comes from the
            // domain object, not from the row.
            return new ViewLogDto
            {
                Id = viewLog.Id,
                PatientIds = this.viewLogRepository.GetPatientIds(viewLog.Id),
                StaffUserId = viewLog.Row.staffUserFk,
                ViewedDate = viewLog.Row.viewedDate.ToInstantFromUtc(),
                ActivityType = viewLog.ActivityType
            };
        }
    }
}
