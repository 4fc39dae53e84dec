/*
 * Declares data access for staff users: lookups by login and email, counts by role, paged
 * searches, and checks of unit, assessment type and order access. The two paged searches return
 * one page of rows plus a total count through an out parameter. GetMostRecentUpdateTime gives a
 * single timestamp across all staff user rows.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IStaffUser_dataAccess : IDataAccessBase<StaffUser_rowdata>
    {
        /// <summary>
        /// A login can match more than one row, hence a list.
        /// </summary>
        List<StaffUser_rowdata> SelectByLogin(String login);

        StaffUser_rowdata SelectByEmailAddress(String emailAddress);

        int CountByRole(Guid roleId);

        /// <summary>
        /// Returns only the page chosen by fetch and offset; rowCount is set through the out
        /// parameter, so one call yields both the page and the total needed for paging.
        /// </summary>
        List<StaffUserDetails> SelectAllVisibleToCurrentUser(
            string filter,
            StaffUserStatusFilter statusFilter,
            Guid? groupFilter,
            Guid? accessGroupFilter,
            QueryParameter<Guid> emailRecipientGroupId,
            bool includeHomeUsers,
            bool isConnect,
            int fetch,
            int offset,
            out int rowCount);

        /// <summary>
        /// Offset and fetch default to null, so paging is optional.
        /// </summary>
        IReadOnlyList<StaffUser_rowdata> SelectByEmailRecipientGroup(
            Guid recipientGroupId,
            Int32? offset = null,
            Int32? fetch = null);

        /// <summary>
        /// Like SelectAllVisibleToCurrentUser, returns one page and reports the total through
        /// rowCount; roleId and destinationPatientId are optional filters.
        /// </summary>
        List<StaffUser_rowdata> SearchHomeUsers(
            string nameQuery,
            Guid? roleId,
            Guid? destinationPatientId,
            int fetch,
            int offset,
            out int rowCount);

        /// <summary>
        /// The inactivity threshold is a whole number of days.
        /// </summary>
        List<StaffUser_rowdata> SearchInactiveExternalUsers(int inactiveDayCount);

        List<StaffUser_rowdata> SearchWithInvalidGroupTypeData();

        bool HasClinicalAccessToAllUnits(Guid staffUserId);

        bool HasClinicalAccessToUnit(Guid staffUserId, Guid unitId);

        List<Guid> GetAllowedAssessmentTypes(Guid staffUserId);

        bool CanViewOrders(Guid staffUserId);

        /// <summary>
        /// Returns the most recent time any column in any staff_user_data row was updated.
        /// This could be due to a UI personalisation preference being saved, a password change, or
        /// any other property in Staff Manager.
        /// </summary>
        Instant? GetMostRecentUpdateTime();
    }

    /// <summary>
    /// The values 0, 1 and 2 are explicit and select all staff, only active staff or only deleted
    /// staff when filtering.
    /// </summary>
    public enum StaffUserStatusFilter
    {
        AllStaff = 0,
        ActiveOnly = 1,
        DeletedOnly = 2
    }
}
