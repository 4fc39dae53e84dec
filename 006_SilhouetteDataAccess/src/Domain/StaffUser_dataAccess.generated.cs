using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    [NoMakeLogCalls(Reason = "Code Generated")]
    /// <summary>
    /// <see cref="Silhouette.DataAccess.Domain.Interfaces.IStaffUser_dataAccess"/> is the primary interface for StaffUser
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("DataSynthesizer.xslt", "")]
    internal abstract class StaffUser_dataAccess : DataAccessBase<StaffUser_rowdata>, IStaffUser_dataAccess
    {
        protected static readonly string StaffUserDetailColumns = "su.id as staffuserid, su.firstName, su.middleName, su.lastName, su.medicalCredentials, su.phone, su.email, su.login, su.status, su.isDeleted, su.type, su.externalAuthenticationProviderFk ";
        protected static readonly string StaffUserDetailOrderBy = "su.login";

        private readonly IClock clock;

        public abstract List<StaffUserDetails> SelectAllVisibleToCurrentUser(string prefix, StaffUserStatusFilter statusFilter, Guid? groupFilter, Guid? accessGroupFilter, QueryParameter<Guid> emailRecipientGroupId, bool includeHomeUsers, bool isConnect, int rowStart, int rowEnd, out int rowCount);

        public List<StaffUser_rowdata> SelectByLogin(string login)
        {
            string query = GetStandardSelect(false, "login = @login and externalAuthenticationProviderFk is null");

            using (IDbCommand command = GetCommand(query))
            {
                command.AddParameterWithValue("@login", DbType.String, login);
                return doSelectQuery(command);
            }
        }

        public StaffUser_rowdata SelectByEmailAddress(string emailAddress)
        {
            string query = GetStandardSelect(false, "email = @emailAddress and externalAuthenticationProviderFk is null");

            using (IDbCommand command = GetCommand(query))
            {
                command.AddParameterWithValue("@emailAddress", DbType.String, emailAddress);
                return doSelectOneQuery(command);
            }
        }

        protected static List<StaffUserDetails> StaffUserDetailsDataReader(IDataReader reader)
        {
            var values = new List<StaffUserDetails>();
            var staffuseridOrdinal = reader.GetOrdinal("staffuserid");
            var firstnameOrdinal = reader.GetOrdinal("firstName");
            var middlenameOrdinal = reader.GetOrdinal("middleName");
            var lastnameOrdinal = reader.GetOrdinal("lastName");
            var medicalcredentialsOrdinal = reader.GetOrdinal("medicalCredentials");
            var phoneOrdinal = reader.GetOrdinal("phone");
            var emailOrdinal = reader.GetOrdinal("email");
            var typeOrdinal = reader.GetOrdinal("type");
            var loginOrdinal = reader.GetOrdinal("login");
            var statusOrdinal = reader.GetOrdinal("status");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var externalAuthenticationProviderFkordinal = reader.GetOrdinal("externalAuthenticationProviderFk");

            while (reader.Read())
            {
                var row = new StaffUserDetails();
                row.StaffUserId = reader.GetGuid(staffuseridOrdinal);
                row.FirstName = reader.GetString(firstnameOrdinal);

                //Handle a null value for middle name and medical credentials
                if (!reader.IsDBNull(middlenameOrdinal))
                {
                    row.MiddleName = reader.GetString(middlenameOrdinal);
                }
                row.LastName = reader.GetString(lastnameOrdinal);

                //Handle a null value for middle name and medical credentials
                if (!reader.IsDBNull(medicalcredentialsOrdinal))
                {
                    row.MedicalCredentials = reader.GetString(medicalcredentialsOrdinal);
                }

                if (!reader.IsDBNull(phoneOrdinal))
                {
                    row.PhoneNumber = reader.GetString(phoneOrdinal);
                }

                if (!reader.IsDBNull(emailOrdinal))
                {
                    row.EmailAddress = reader.GetString(emailOrdinal);
                }

                row.Type = (UserType)reader.GetInt16(typeOrdinal);
                row.Status = (StaffUserStatus)reader.GetInt32(statusOrdinal);

                if (!reader.IsDBNull(loginOrdinal))
                {
                    row.LoginName = reader.GetString(loginOrdinal);
                }

                row.IsDeleted = reader.GetBoolean(isDeletedOrdinal);

                if (!reader.IsDBNull(externalAuthenticationProviderFkordinal))
                {
                    row.ExternalAuthenticationProviderId = reader.GetGuid(externalAuthenticationProviderFkordinal);
                }
                else
                {
                    row.ExternalAuthenticationProviderId = null;
                }

                values.Add(row);
            }

            return values;
        }

        /// <summary>
        /// Counts the number of users with the specified role assigned
        /// </summary>
        /// <param name="roleId">Role to look for</param>
        /// <returns>
        /// The number of users with the specified group role assigned
        /// </returns>
        public int CountByRole(Guid roleId)
        {
            string query =
            @"SELECT COUNT (DISTINCT su.id) FROM [StaffUserRole] sur
            INNER JOIN StaffUser su on su.id = sur.staffUserFk
            WHERE roleFk = @RoleFk AND su.isDeleted = 0 AND sur.isDeleted = 0";

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@RoleFk", DbType.Guid, roleId);
                return CountItems(command);
            }
        }

        public IReadOnlyList<StaffUser_rowdata> SelectByEmailRecipientGroup(
            Guid recipientGroupId, int? offset = null, int? fetch = null)
        {
            var query = "select " + standardColumns + " from " + tableName + " " + tableNameAlias + " inner join StaffUserRecipientGroup surg" +
                " on surg.staffUserFk = " + tableNameAlias + ".id where surg.recipientGroupFk = @recipientGroupId and " + tableNameAlias +
                ".isDeleted = 0 and surg.isdeleted = 0 order by surg.id";

            if (offset.HasValue && fetch.HasValue)
            {
                query += " OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY";
            }

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@recipientGroupId", DbType.Guid, recipientGroupId);

                if (offset.HasValue && fetch.HasValue)
                {
                    command.AddParameterWithValue("@offset", DbType.Int32, offset.Value);
                    command.AddParameterWithValue("@fetch", DbType.Int32, fetch.Value);
                }
                return doSelectQuery(command);
            }
        }

        protected static string GenerateSelectAllVisibleToCurrentUserQuery(
            string prefix, StaffUserStatusFilter statusFilter, Guid? groupFilter, Guid? accessGroupFilter,
            QueryParameter<Guid> emailRecipientGroupId, bool includeHomeUsers, bool isConnect, string selectClause, string orderByClause)
        {
            var includeAccessGroups = accessGroupFilter.HasValue;
            var currentUser = System.Security.Claims.ClaimsPrincipal.Current;

            bool canSearchClinicalUsers = false;
            bool canSearchClinicalUsersOutsideOwnAccessGroup = false;

            if (emailRecipientGroupId != null)
            {
                if (!currentUser.HasRights(OrganizationRights.CanManageEmailLists))
                {
                    throw new InvalidOperationException("User without CanManageEmailLists permission cannot search by email group");
                }
                canSearchClinicalUsers = true;
                canSearchClinicalUsersOutsideOwnAccessGroup = true;
            }
            else if (currentUser.IsStaffUser())
            {
                canSearchClinicalUsers = currentUser.HasRights(UserRights.CanManageClinicalUsers);
                canSearchClinicalUsersOutsideOwnAccessGroup = currentUser.HasRights(UserRights.CanViewAllClinicalUsers);

                if (canSearchClinicalUsers && !canSearchClinicalUsersOutsideOwnAccessGroup)
                {
                    includeAccessGroups = true;
                }
            }

            var query = new StringBuilder();
            query.Append(@"SELECT ");
            query.Append(selectClause);
            query.Append(@" FROM StaffUser su ");

            if (groupFilter.HasValue)
            {
                query.Append(
                    string.Format(@" INNER JOIN StaffUserRole susg on su.id = susg.staffUserFk AND susg.isDeleted = 0 INNER JOIN Role sg on sg.id = susg.roleFk AND sg.isDeleted = 0 AND sg.id = '{0}'",
                        groupFilter.Value));
            }

            if (includeAccessGroups)
            {
                query.Append(@" INNER JOIN StaffUserAccessGroup suag on su.id = suag.staffUserFk AND suag.isDeleted = 0 ");

                if (accessGroupFilter.HasValue)
                {
                    query.Append(string.Format(@" AND suag.accessGroupFk = '{0}' ", accessGroupFilter.Value));
                }
            }

            query.Append(@" WHERE 1 = 1 ");

            if (!string.IsNullOrEmpty(prefix))
            {
                query.Append(
                    @" AND (su.firstName like @prefix OR su.middleName like @prefix or su.lastname like @prefix or su.phone like @prefix or su.email like @prefix or su.login like @prefix) ");
            }

            switch (statusFilter)
            {
                case StaffUserStatusFilter.ActiveOnly:
                    query.Append(@" AND su.isDeleted = 0 ");
                    break;
                case StaffUserStatusFilter.DeletedOnly:
                    query.Append(@" AND su.isDeleted = 1 ");
                    break;
                case StaffUserStatusFilter.AllStaff:
                    break;
                default:
                    throw new ArgumentException("Invalid status filter", "statusFilter");
            }

            if (!isConnect && emailRecipientGroupId != null)
            {
                query.Append(emailRecipientGroupId.IsEqual ? " AND EXISTS " : " AND NOT EXISTS ");
                query.AppendFormat(
                    @"(select id from StaffUserRecipientGroup surg where surg.recipientGroupFk = '{0:D}' AND surg.staffUserFk = su.id AND surg.isDeleted = 0) ",
                              emailRecipientGroupId.Value);
            }

            if (currentUser.IsStaffUser())
            {
                // clinical users cannot be viewed by home users
                var currentStaffUserId = currentUser.GetStaffUserId();
                if (currentStaffUserId != null)
                {
                    if (!canSearchClinicalUsers)
                    {
                        // this user may not see clinical users
                        query.Append(" AND su.type <> 0 ");
                    }

                    if (canSearchClinicalUsers && !canSearchClinicalUsersOutsideOwnAccessGroup)
                    {
                        // this user may only see members of their own access groups
                        query.AppendFormat("AND suag.accessGroupFk IN (SELECT suag2.accessGroupFk FROM StaffUserAccessGroup suag2 WHERE suag2.staffUserFk = '{0:D}' AND suag2.isDeleted = 0)", currentStaffUserId.Value);
                    }

                    var canManageHomeUsers = currentUser.HasRights(UserRights.CanManageHomeUsers);
                    if (!canManageHomeUsers || !includeHomeUsers)
                    {
                        // don't want to include home users
                        query.Append(" AND su.type <> 1 ");
                    }
                }
                else
                {
                    query.AppendFormat(" AND 1 = 0 ");
                }
            }

            if (!string.IsNullOrEmpty(orderByClause))
            {
                query.Append(" ORDER BY " + orderByClause);
            }

            return query.ToString();
        }

        public List<StaffUser_rowdata> SearchHomeUsers(string nameQuery, Guid? roleId, Guid? destinationPatientId, int fetch, int offset, out int rowCount)
        {
            var isFilteredByName = !string.IsNullOrWhiteSpace(nameQuery);
            var isFilteredByRole = roleId != null;
            var isFilteredByPatient = destinationPatientId != null;

            var countQuery = BuildSearchHomeUserQuery(isFilteredByName, isFilteredByRole, isFilteredByPatient, true);
            var query = BuildSearchHomeUserQuery(isFilteredByName, isFilteredByRole, isFilteredByPatient, false, "lastName, firstName, middleName");

            using (var countCommand = GetCommand())
            {
                countCommand.AddParameterWithValue("@prefix", System.Data.DbType.String, nameQuery + "%");
                if (isFilteredByRole)
                {
                    countCommand.AddParameterWithValue("@groupId", System.Data.DbType.String, roleId.Value.ToString());
                }
                if (isFilteredByPatient)
                {
                    countCommand.AddParameterWithValue("@patientId", System.Data.DbType.String, destinationPatientId.Value.ToString());
                }
                countCommand.CommandText = countQuery;
                rowCount = (int)DoScalarQuery(countCommand);
            }

            using (var command = GetCommand())
            {
                command.AddParameterWithValue("@prefix", System.Data.DbType.String, nameQuery + "%");
                if (isFilteredByRole)
                {
                    command.AddParameterWithValue("@groupId", System.Data.DbType.String, roleId.Value.ToString());
                }
                if (isFilteredByPatient)
                {
                    command.AddParameterWithValue("@patientId", System.Data.DbType.String, destinationPatientId.Value.ToString());
                }
                command.AddParameterWithValue("@fetch", System.Data.DbType.Int32, fetch);
                command.AddParameterWithValue("@offset", System.Data.DbType.Int32, offset);
                command.CommandText = query;

                return doSelectQuery(command);
            }
        }

        public List<StaffUser_rowdata> SearchInactiveExternalUsers(int inactiveDayCount)
        {
            string condition1 = tableNameAlias + ".externalAuthenticationProviderFk IS NOT NULL";

            string condition2 = @"(select isNull(max(lal.dateOccurred), '2000-01-01')
                                        from LoginAttemptLog lal
                                       where lal.staffUserFk = " + tableNameAlias + ".id and lal.reason = 99)\r\n                                      < @cutoffDate";

            string query = GetStandardSelect(false, $" {condition1} AND {condition2} ");

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@cutoffDate", DbType.DateTime, DateTime.UtcNow.AddDays(-inactiveDayCount));

                return doSelectQuery(command);
            }
        }

        public List<StaffUser_rowdata> SearchWithInvalidGroupTypeData()
        {
            var query =
            @"select su.*
          from StaffUser su
          JOIN StaffUserRole sur on su.id = sur.staffUserFk
          JOIN Role sg on sg.id = sur.roleFk
         where (sg.type = 1 /*home user*/
                  and exists (select 1 from StaffUserAccessGroup ch where ch.staffUserFk = su.id and ch.isDeleted = 0))
            or (sg.type = 1 /*home user*/
                  and exists (select 1 from StaffUserRecipientGroup ch where ch.staffUserFk = su.id and ch.isDeleted = 0))
            or (sg.type = 0 /*clinical user*/
                  and exists (select 1 from StaffUserPatient ch where ch.staffUserFk = su.id and ch.isDeleted = 0))";

            using (var command = GetCommand(query))
            {
                return doSelectQuery(command);
            }
        }

        public bool HasClinicalAccessToAllUnits(Guid staffUserId)
        {
            var query = @"SELECT dbo.fn_canUserAccessAllUnits(@staffUserId)";

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
                return (bool)DoScalarQuery(command);
            }
        }

        public bool HasClinicalAccessToUnit(Guid staffUserId, Guid unitId)
        {
            var query = @"SELECT CAST(IIF(EXISTS(select * FROM dbo.fn_getUnitsVisibleToUser(@staffUserId) u WHERE u.id = @unitId), 1, 0) as bit)";

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
                command.AddParameterWithValue("@unitId", DbType.Guid, unitId);
                return (bool)DoScalarQuery(command);
            }
        }

        public List<Guid> GetAllowedAssessmentTypes(Guid staffUserId)
        {
            var query =
            @"SELECT DISTINCT at.id FROM AssessmentType at
        INNER JOIN RoleAssessmentType sgat on at.id = sgat.assessmentTypeFk
        INNER JOIN Role sg on sg.id = sgat.roleFk
        INNER JOIN StaffUserRole sur on sur.roleFk = sg.id
        WHERE sur.staffUserFk = @StaffUserId AND (at.type = 1 OR at.type = 2)
        AND at.isDeleted = 0 AND sgat.isDeleted = 0 AND sg.isDeleted = 0 AND sur.isDeleted = 0";

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@StaffUserId", DbType.Guid, staffUserId);

                var assessmentTypeIds = new List<Guid>();

                DoExecuteReader(command, reader => assessmentTypeIds.Add((Guid)reader[0]));

                return assessmentTypeIds;
            }
        }

        /// <summary>
        /// Builds query and appropriate parameters to search home users.  
        /// </summary>
        /// <param name="filterByName">If true, there must be a parameter @prefix with the value to search for.</param>
        /// <param name="filterByGroup">If true, there must be a parameter @groupId with the role to search for.</param>
        /// <param name="filterByPatientId">If true, there must be a parameter @patientId with the patient id to search for.</param>
        /// <param name="countOnly">If returning only the count/offset paging info.</param>
        /// <param name="orderBy">If provided, returns the query in this sorted order.</param>
        /// <returns>Home users searching query.</returns>
        private string BuildSearchHomeUserQuery(bool filterByName, bool filterByGroup, bool filterByPatientId, bool countOnly, string orderBy = "")
        {
            var query = countOnly
                ? $" SELECT COUNT(DISTINCT {tableNameAlias}.id) FROM {tableName} {tableNameAlias}"
                : GetBasicDistinctSelect();

            var builder = new StringBuilder(query);
            builder.Append($@" INNER JOIN StaffUserRole sur on su.id = sur.staffUserFk JOIN Role sg on sg.id = sur.roleFk
                   WHERE {tableNameAlias}.isDeleted = 0
                     AND sg.isDeleted = 0
                     AND sur.isDeleted = 0
                     AND sg.type = 1 ");

            if (filterByName)
            {
                builder.Append(" AND (su.firstName like @prefix OR su.middleName like @prefix OR su.lastname like @prefix OR su.login like @prefix OR su.email like @prefix) ");
            }
            if (filterByGroup)
            {
                builder.Append(" AND sur.roleFk = @groupId ");
            }
            if (filterByPatientId)
            {
                builder.Append(@" AND NOT EXISTS (SELECT 1
                                       FROM StaffUserPatient sup
                                      WHERE sup.patientFk = @patientId
                                        AND sup.staffUserFk = su.id
                                        AND sup.isDeleted = 0) ");
            }

            if (!countOnly)
            {
                builder.Append(this.GetGeneralPageSizing(orderBy, "@offset", "@fetch"));
            }

            return builder.ToString();
        }

        public bool CanViewOrders(Guid staffUserId)
        {
            string query = @"select COUNT(u.id) from unit u where u.showOrders = 1 and u.isDeleted = 0 and u.id in (select * from dbo.fn_getUnitsVisibleToUser(@staffUserId))";

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
                int count = (int)DoScalarQuery(command);
                return count > 0;
            }
        }

        protected override String GetGeneralOrderByString()
        {
            return " order by lastName, firstName, middleName ";
        }

        /// <summary>
        /// Datetime of the most recent record change.
        /// </summary>
        /// <returns>Datetime of the most recent record change.</returns>
        public Instant? GetMostRecentUpdateTime()
        {
            string query = "SELECT TOP 1 serverChangeDate FROM StaffUser order by serverChangeDate desc";

            using (var command = GetCommand(query))
            {
                var dateTimeUtc = (DateTime?)DoScalarQuery(command);
                if (dateTimeUtc != null)
                {
                    return Instant.FromDateTimeUtc(DateTime.SpecifyKind(dateTimeUtc.Value, DateTimeKind.Utc));
                }
            }

            return null;
        }

        public StaffUser_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(StaffUser_rowdata row)
        {
            //Sync loop - new clients should never sync changes to old server
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            string insertStatement =
                @"insert [StaffUser] (id, [login], [serverChangeDate], [isDeleted], [status], [statusChangeDate], [email], [phone], [middleName], [firstName], [lastName], [detailsChangeDate], [externalAuthenticationProviderFk], [type], [medicalCredentials]) values(@id, @login, @serverChangeDate, @isDeleted, @status, @statusChangeDate, @email, @phone, @middleName, @firstName, @lastName, @detailsChangeDate, @externalAuthenticationProviderFk, @type, @medicalCredentials)";

            using (var command = GetCommand(insertStatement))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@login", DbType.String, nullForNothing(row.login));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                command.AddParameterWithValue("@statusChangeDate", DbType.DateTime, nullForNothing(row.statusChangeDate));
                command.AddParameterWithValue("@email", DbType.String, nullForNothing(row.email));
                command.AddParameterWithValue("@phone", DbType.String, nullForNothing(row.phone));
                command.AddParameterWithValue("@middleName", DbType.String, nullForNothing(row.middleName));
                command.AddParameterWithValue("@firstName", DbType.String, nullForNothing(row.firstName));
                command.AddParameterWithValue("@lastName", DbType.String, nullForNothing(row.lastName));
                command.AddParameterWithValue("@detailsChangeDate", DbType.DateTime, nullForNothing(row.detailsChangeDate));
                command.AddParameterWithValue("@externalAuthenticationProviderFk", DbType.Guid, nullForNothing(row.externalAuthenticationProviderFk));
                command.AddParameterWithValue("@type", DbType.Int16, nullForNothing(row.type));
                command.AddParameterWithValue("@medicalCredentials", DbType.String, nullForNothing(row.medicalCredentials));
                DoQuery(command);
            }
        }

        public void update(StaffUser_rowdata row)
        {
            //Sync loop - new clients should never sync changes to old server
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            string updateStatement =
                @"update [StaffUser] set [login] = @login, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [isDeleted] = @isDeleted, [status] = @status, [statusChangeDate] = @statusChangeDate, [email] = @email, [phone] = @phone, [middleName] = @middleName, [firstName] = @firstName, [lastName] = @lastName, [detailsChangeDate] = @detailsChangeDate, [externalAuthenticationProviderFk] = @externalAuthenticationProviderFk, [type] = @type, [medicalCredentials] = @medicalCredentials  where id = @id";

            using (var command = GetCommand(updateStatement))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@login", DbType.String, nullForNothing(row.login));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2) ? 2 : 1);
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                command.AddParameterWithValue("@statusChangeDate", DbType.DateTime, nullForNothing(row.statusChangeDate));
                command.AddParameterWithValue("@email", DbType.String, nullForNothing(row.email));
                command.AddParameterWithValue("@phone", DbType.String, nullForNothing(row.phone));
                command.AddParameterWithValue("@middleName", DbType.String, nullForNothing(row.middleName));
                command.AddParameterWithValue("@firstName", DbType.String, nullForNothing(row.firstName));
                command.AddParameterWithValue("@lastName", DbType.String, nullForNothing(row.lastName));
                command.AddParameterWithValue("@detailsChangeDate", DbType.DateTime, nullForNothing(row.detailsChangeDate));
                command.AddParameterWithValue("@externalAuthenticationProviderFk", DbType.Guid, nullForNothing(row.externalAuthenticationProviderFk));
                command.AddParameterWithValue("@type", DbType.Int16, nullForNothing(row.type));
                command.AddParameterWithValue("@medicalCredentials", DbType.String, nullForNothing(row.medicalCredentials));
                DoQuery(command);
            }
        }

        protected override List<StaffUser_rowdata> ReadRows(IDataReader reader)
        {
            var values = new List<StaffUser_rowdata>();
            var idOrdinal = reader.GetOrdinal("id");
            var loginOrdinal = reader.GetOrdinal("login");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var statusOrdinal = reader.GetOrdinal("status");
            var statusChangeDateOrdinal = reader.GetOrdinal("statusChangeDate");
            var emailOrdinal = reader.GetOrdinal("email");
            var phoneOrdinal = reader.GetOrdinal("phone");
            var middleNameOrdinal = reader.GetOrdinal("middleName");
            var firstNameOrdinal = reader.GetOrdinal("firstName");
            var lastNameOrdinal = reader.GetOrdinal("lastName");
            var detailsChangeDateOrdinal = reader.GetOrdinal("detailsChangeDate");
            var externalAuthenticationProviderFkOrdinal = reader.GetOrdinal("externalAuthenticationProviderFk");
            var typeOrdinal = reader.GetOrdinal("type");
            var medicalCredentialsOrdinal = reader.GetOrdinal("medicalCredentials");

            while (reader.Read())
            {
                var id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));
                var row = new StaffUser_rowdata(id, modSyncState, serverChangeDate);

                if (reader.IsDBNull(loginOrdinal))
                {
                    row.login = null;
                }
                else
                {
                    row.login = reader.GetString(loginOrdinal);
                }
                row.isDeleted = reader.GetBoolean(isDeletedOrdinal);
                row.status = reader.GetInt32(statusOrdinal);
                row.statusChangeDate = reader.GetDateTimeUtc(statusChangeDateOrdinal);
                if (reader.IsDBNull(emailOrdinal))
                {
                    row.email = null;
                }
                else
                {
                    row.email = reader.GetString(emailOrdinal);
                }
                if (reader.IsDBNull(phoneOrdinal))
                {
                    row.phone = null;
                }
                else
                {
                    row.phone = reader.GetString(phoneOrdinal);
                }
                if (reader.IsDBNull(middleNameOrdinal))
                {
                    row.middleName = null;
                }
                else
                {
                    row.middleName = reader.GetString(middleNameOrdinal);
                }
                row.firstName = reader.GetString(firstNameOrdinal);
                row.lastName = reader.GetString(lastNameOrdinal);
                row.detailsChangeDate = reader.GetDateTimeUtc(detailsChangeDateOrdinal);
                if (reader.IsDBNull(externalAuthenticationProviderFkOrdinal))
                {
                    row.externalAuthenticationProviderFk = null;
                }
                else
                {
                    row.externalAuthenticationProviderFk = reader.GetGuid(externalAuthenticationProviderFkOrdinal);
                }
                row.type = reader.GetInt16(typeOrdinal);
                if (reader.IsDBNull(medicalCredentialsOrdinal))
                {
                    row.medicalCredentials = null;
                }
                else
                {
                    row.medicalCredentials = reader.GetString(medicalCredentialsOrdinal);
                }
                values.Add(row);
            }

            return values;
        }

        protected override string tableName { get { return "[StaffUser]"; } }

        protected override string tableNameAlias { get { return "[su]"; } }

        protected override string standardColumns { get { return " [su].[id], [su].[login], [su].[serverChangeDate], [su].[modSyncState], [su].[isDeleted], [su].[status], [su].[statusChangeDate], [su].[email], [su].[phone], [su].[middleName], [su].[firstName], [su].[lastName], [su].[detailsChangeDate], [su].[externalAuthenticationProviderFk], [su].[type], [su].[medicalCredentials] "; } }

        protected override bool isSoftDelete { get { return true; } }
    }
}
