namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Domain;
    using NodaTime;

    using Silhouette.Shared.Security;

    /// <summary>
    /// The view log repository.
    /// </summary>
    public class ViewLogRepository : IViewLogRepository
    {
        /// <summary>
        /// The clock is injected so the default viewed time can be controlled in tests.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewLogRepository"/> class.
        /// </summary>
        /// <param name="clock">
        /// The clock.
        /// </param>
        public ViewLogRepository(IClock clock)
        {
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        /// <summary>
        /// Gets the view log for a patient.
        /// </summary>
        /// <param name="patientId">
        /// The patient id.
        /// </param>
        /// <param name="fetch">
        /// The fetch
        /// </param>
        /// <param name="offset">
        /// The offset.
        /// </param>
        /// <param name="activityType">
        /// The activity type.
        /// </param>
        /// <returns>
        /// A <see cref="List{T}"/> of <see cref="ViewLog"/>.
        /// </returns>
        public List<ViewLog> Get(
            Guid patientId, int fetch, int offset, ViewLogActivityType? activityType)
        {
            // Paging is passed straight through; a null activity type is handed on to the select
            // unchanged.
            return ViewLog.Select(patientId, fetch, offset, activityType);
        }

        /// <summary>
        /// Gets the patient id list for post from the view log patient.
        /// </summary>
        /// <param name="viewLogId">
        /// The view log id.
        /// </param>
        /// <returns>
        /// A <see cref="List{T}"/> of <see cref="Guid"/>.
        /// </returns>
        public List<Guid> GetPatientIds(Guid viewLogId)
        {
            var viewlogPatientData = ViewLogPatient.SelectByViewLogId(viewLogId);
            // Only the patient foreign keys are returned, in the order the select yields them.
            return viewlogPatientData.Select(viewLogPatient => viewLogPatient.Row.patientFk).ToList();
        }

        /// <summary>
        /// Create a view log entry and associate it with a patient.
        /// </summary>
        /// <param name="patientId">
        /// The patient Id.
        /// </param>
        /// <param name="staffUserId">
        /// The staff User Id.
        /// </param>
        /// <param name="viewedDate">
        /// The viewed Date.
        /// </param>
        /// <param name="activityType">
        /// The activity type.
        /// </param>
        /// <param name="deviceId">The device ID</param>
        public void Create(
            Guid patientId, 
            Guid staffUserId, 
            DateTime? viewedDate = null, 
            ViewLogActivityType activityType = ViewLogActivityType.ViewPatient,
            Guid? deviceId = null)
        {
            // The entry is attributed to the staff user through an audit-log user wrapper.
            var viewLog = ViewLog.CreateNew(AuditLogUser.StaffUser(staffUserId));
            // With no date given, the current instant is used in UTC, so stored times are UTC by
            // default.
            viewLog.Row.viewedDate = viewedDate ?? clock.GetCurrentInstant().ToDateTimeUtc();
            viewLog.Row.activityType = (int)activityType;
            // The view log is saved first because the patient link needs its Id.
            viewLog.Save(false);

            var viewLogPatient = ViewLogPatient.CreateNew(viewLog.Id, patientId, deviceId);
            // The two saves are separate with no transaction here, so a failure on this one leaves
            // a view log with no patient.
            viewLogPatient.Save(false);
        }
    }
}
