/*
 * Reads and writes rows of the Patient table and builds the SQL that limits which patients a given
 * user may see. Query text is assembled as strings, passed to GetCommand, given named parameters,
 * and run through the base class helpers doSelectQuery, DoQuery or DoScalarQuery, with ReadRows
 * turning reader rows back into Patient_rowdata objects. The visibility path runs from
 * SelectAllVisibleToUser or SelectPatientsWithOrders into BuildSelectAllVisibleToUserQuery, which
 * picks a FROM/WHERE shape by user kind and then appends optional filters. A null builder result
 * means no patients are visible, and callers turn it into an empty result without querying.
 * Inserts and updates stamp serverChangeDate from the injected clock before writing.
 */
using Dapper;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    ///     Provides general purpose data access methods for the Patient table.
    /// </summary>
    internal abstract class Patient_dataAccess : DataAccessBase<Patient_rowdata>
    {
        /// <summary>
        /// Time source for the serverChangeDate stamped by insert and update; set once in the
        /// constructor, which falls back to the system clock, so a caller can pass a fixed clock to
        /// get a known timestamp.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Sets only serverChangeDate of one patient to the current UTC time and leaves every other
        /// column as it is; if no row has this id, the statement changes nothing. The time comes
        /// from SystemClock.Instance rather than the clock field, and is written without the
        /// centisecond truncation that insert and update apply.
        /// </summary>
        public void TouchPatientServerChangeDate(Guid patientId)
        {
            string sqlUpdate = "update patient set serverChangeDate = @serverChangeDate where id = @patientId";

            using (IDbCommand cmd = GetCommand(sqlUpdate))
            {
                IDbCommandExtensions.AddParameterWithValue(cmd, "@patientId", DbType.Guid, patientId);
                IDbCommandExtensions.AddParameterWithValue(cmd, "@serverChangeDate", DbType.DateTime, SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc());

                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Finds patients whose column for the given attribute type equals value, optionally
        /// leaving out one patient. The attribute type is mapped to a column name through
        /// PatientAttributeTypes; only that column name is placed in the SQL text, while value and
        /// the excluded id are sent as parameters.
        /// </summary>
        public List<Patient_rowdata> SelectByAttributeTypeAndValue(Guid attributeTypeId, string value, Guid? excludedPatientId)
        {
            string column = PatientAttributeTypes.GetColumnNameForAttributeTypeKey(attributeTypeId);

            // A null column means the attribute type has no column on the Patient table, so the
            // call throws ArgumentOutOfRangeException before any SQL is built.
            if(column == null)
            {
                throw new ArgumentOutOfRangeException("attributeTypeId must be an attribute persisted on the Patient database table");
            }

            // The WHERE text and the parameters added below are guarded by the same check, so
            // @excludedPatientId is referenced only when it also gets a value. Example: column X
            // with an excluded id gives "X = @value AND id <> @excludedPatientId".
            string where = column + " = @value";

            if(excludedPatientId != null)
            {
                where += " AND id <> @excludedPatientId";
            }

            // The first argument sits where SelectByUnit passes includeDeleted; it is false here.
            var sqlSelect = GetStandardSelect(false, where);

            using (var cmd = GetCommand(sqlSelect))
            {
                if (excludedPatientId != null)
                {
                    IDbCommandExtensions.AddParameterWithValue(cmd, "@excludedPatientId", DbType.Guid, excludedPatientId);
                }

                IDbCommandExtensions.AddParameterWithValue(cmd, "@value", DbType.String, value);

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Lists every patient the current user may see, with no name filter, no exclusions and
        /// maxRows 0, so no TOP clause is added. The user is taken from ClaimsPrincipal.Current, so
        /// the ambient principal must be set for the calling thread.
        /// </summary>
        public List<Patient_rowdata> SelectAllVisibleToCurrentUser()
        {
            return SelectAllVisibleToUser(string.Empty, null, 0, ClaimsPrincipal.Current.GetUserInfo());
        }

        public List<Patient_rowdata> SelectAllVisibleToUser(string prefix, Guid[] excludedPatientIds, int maxRows, SilhouetteUserInfo user, StaffUserPatientAccessStatus? patientAccessStatus = null)
        {
            StringBuilder query = new StringBuilder();

            query.Append("SELECT");

            if (maxRows > 0)
            {
                query.AppendFormat(" TOP ({0}) ", maxRows);
            }

            // The builder returns null when a clinical user has no visible units; the
            // null-conditional append below and the null check in ExecuteSelectQuery turn that
            // into an empty list without a database call.
            query = BuildSelectAllVisibleToUserQuery(query, prefix, excludedPatientIds, user, patientAccessStatus);

            query?.Append(" ORDER BY p.lastName, p.firstName, p.domainId ");

            // startRow and endRow are null because this text has no paging placeholders; prefix
            // and access status are passed so the placeholders the builder may have written
            // receive values.
            return ExecuteSelectQuery(query, prefix, null, null, patientAccessStatus);
        }

        /// <summary>
        /// Returns visible patients that have at least one non-deleted order with the given status,
        /// scheduled at or before to, inside a non-deleted encounter. No name filter, exclusions or
        /// ORDER BY are applied. No access status is passed, so home users fall back to the fixed
        /// accessStatus = 1 filter.
        /// </summary>
        public IReadOnlyList<Patient_rowdata> SelectPatientsWithOrders(SilhouetteUserInfo user, OrderStatus status, DateTime to)
        {
            var query = new StringBuilder("SELECT");

            query = BuildSelectAllVisibleToUserQuery(query, string.Empty, null, user);

            // Null means no visible units, so an empty array is returned without querying.
            if (query == null)
            {
                return Array.Empty<Patient_rowdata>();
            }

            // The EXISTS clause begins with AND and so depends on the builder leaving an open
            // WHERE condition; includeDeleted is left false here, so every branch ends with an
            // isDeleted or unit test. tableNameAlias gives "[p]", the same alias each builder
            // branch assigns to Patient.
            query.Append(
                $@"AND EXISTS (
                  SELECT  e.patientFk
                  FROM    dbo.Encounter e
                          INNER JOIN dbo.[Order] o ON e.id = o.encounterFk
                  WHERE   e.patientFk = {tableNameAlias}.id
                          AND e.isDeleted = 0
                          AND o.isDeleted = 0
                          AND o.[status] = @status
                          AND o.scheduledDateUtc <= @to
                )");

            using (var cmd = GetCommand(query.ToString()))
            {
                // The status is sent as its integer value; to is sent exactly as given, with no
                // conversion to UTC here.
                cmd.AddParameterWithValue("@status", DbType.Int32, (int)status);
                cmd.AddParameterWithValue("@to", DbType.DateTime, to);

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Runs a visibility query, adding a parameter only when its input is present. The query
        /// text must match: a placeholder in the text with no parameter added would be undeclared
        /// when the command runs. A null query yields an empty list without a database call.
        /// </summary>
        protected List<Patient_rowdata> ExecuteSelectQuery(StringBuilder query, string prefix, int? startRow, int? endRow, StaffUserPatientAccessStatus? patientAccessStatus = null)
        {
            if (query == null)
            {
                return new List<Patient_rowdata>();
            }

            using (IDbCommand cmd = GetCommand(query.ToString()))
            {
                // One prefix becomes two patterns. For "Sm", @prefix is "Sm%", a starts-with match
                // on first and last names, and @contains is "%Sm%", a match anywhere in domainId.
                // Any % or _ inside prefix keeps its LIKE meaning.
                if (!string.IsNullOrEmpty(prefix))
                {
                    cmd.AddParameterWithValue("@prefix", DbType.String, prefix + "%");
                    cmd.AddParameterWithValue("@contains", DbType.String, "%" + prefix + "%");
                }

                // Nothing in this class writes @startRow or @endRow into query text; they are only
                // added for text from derived classes that pages.
                if (startRow.HasValue)
                {
                    cmd.AddParameterWithValue("@startRow", DbType.Int32, startRow.Value);
                }

                if (endRow.HasValue)
                {
                    cmd.AddParameterWithValue("@endRow", DbType.Int32, endRow.Value);
                }

                // BuildSelectAllVisibleToHomeUser writes @accessStatus under the same condition,
                // so the placeholder and its value always appear together for home users.
                if (patientAccessStatus != null)
                {
                    cmd.AddParameterWithValue("@accessStatus", DbType.Int16, (int)patientAccessStatus.Value);
                }


                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Appends the column list and a FROM/WHERE for the user's kind, then an optional name
        /// filter, exclusions and unit filter, each as " and ...". Returns the same builder, or
        /// null when a clinical user sees no units. Branch order matters: the exact ClinicalUser
        /// type is tested before IsClinicalUser and gets patients from every unit, other clinical
        /// users are limited to their units, home users to patients linked to them, and any other
        /// user throws NotSupportedException.
        /// </summary>
        protected StringBuilder BuildSelectAllVisibleToUserQuery(StringBuilder query, string prefix, Guid[] excludedPatientIds, SilhouetteUserInfo user, StaffUserPatientAccessStatus? patientAccessStatus = null, Guid[] unitFilter = null, bool includeDeleted = false)
        {
            query.Append(standardColumns);

            if (user.Type == SilhouetteUserInfo.UserType.ClinicalUser)
            {
                query.Append(" FROM Patient p where ");

                if (!includeDeleted)
                {
                    query.Append("p.isDeleted = 0 ");
                }
            }
            else if (user.IsClinicalUser)
            {
                // Null means the user has no clinically visible units; it is passed up so callers
                // skip the query altogether.
                var clinicalUserQuery = BuildSelectAllVisibleToClinicalUser(user, includeDeleted);
                if (clinicalUserQuery == null)
                {
                    return null;
                }
                query.Append(clinicalUserQuery);
            }
            else if (user.IsHomeUser)
            {
                // The home user query always filters isDeleted = 0 on both Patient and
                // StaffUserPatient, so a request for deleted patients is refused instead of being
                // ignored.
                if (includeDeleted)
                {
                    throw new NotSupportedException("Unable to return deleted patients for home user.");
                }
                query.Append(BuildSelectAllVisibleToHomeUser(user, patientAccessStatus));
            }
            else
            {
                throw new NotSupportedException("Staff Group type not recognized.");
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                query.Append(" and (p.firstname like @prefix");
                query.Append(" or p.lastname like @prefix");
                query.Append(" or p.domainId like @contains");
                query.Append(")");
            }
            // Each excluded id is written as a quoted literal; a Guid formats as hex digits and
            // hyphens. Two ids a and b give " and p.id not in ('a','b')"; a null or empty array
            // adds nothing.
            if (excludedPatientIds != null && excludedPatientIds.Length > 0)
            {
                query.Append(" and p.id not in (");

                foreach (var patientId in excludedPatientIds)
                {
                    query.AppendFormat("'{0}',", patientId);
                }

                // Drops the comma left after the last id.
                query.Remove(query.Length - 1, 1);

                query.Append(")");
            }

            if (unitFilter != null && unitFilter.Any())
            {
                // Unit ids u1 and u2 give " and p.unitFk in ('u1','u2')"; a null or empty filter
                // adds nothing.
                query.Append(" and p.unitFk in ('" + string.Join("','", unitFilter) + "')");
            }

            return query;
        }

        /// <summary>
        /// Limits patients to the units that Unit.SelectAllClinicallyVisibleToUser returns for this
        /// user, writing each unit id as a quoted literal into an IN list. Returns null when that
        /// list is empty.
        /// </summary>
        private string BuildSelectAllVisibleToClinicalUser(SilhouetteUserInfo user, bool includeDeleted)
        {
            var unitIds = Unit.SelectAllClinicallyVisibleToUser(user)
                .Select(unit => $"'{unit.id}'")
                .ToArray();

            if (unitIds.Any())
            {
                // With includeDeleted false and two units the result is " FROM Patient p WHERE
                // p.isDeleted = 0 AND p.unitFk in ('u1','u2')"; with true the isDeleted test is
                // left out.
                string selectedDeletedRecordsClause = includeDeleted ? string.Empty : "p.isDeleted = 0 AND";
                string visibleUnitsClause = string.Join(",", unitIds);
                return $" FROM Patient p WHERE {selectedDeletedRecordsClause} p.unitFk in ({visibleUnitsClause})";
            }

            // An empty "in ()" list would not be valid SQL, so null is returned and callers
            // produce an empty result instead.
            return null; // Display no patients
        }

        /// <summary>
        /// Joins Patient to StaffUserPatient on this user's staff id, so only patients linked to
        /// the user appear, and both the patient and the link must be non-deleted.
        /// StaffUserId.Value is read with no check, so the user must have a staff id.
        /// </summary>
        private string BuildSelectAllVisibleToHomeUser(SilhouetteUserInfo user, StaffUserPatientAccessStatus? patientAccessStatus = null)
        {
            StringBuilder query = new StringBuilder();

            query.Append(string.Format(@" FROM Patient p
                      INNER JOIN StaffUserPatient sup ON sup.patientFk = p.id AND sup.staffUserFk = '{0}'
                    WHERE p.isDeleted = 0 AND sup.isDeleted = 0 ", user.StaffUserId.Value));

            // With a status, the filter uses the @accessStatus parameter that ExecuteSelectQuery
            // adds under the same condition; without one, the value 1 is written into the text.
            if (patientAccessStatus != null)
            {
                query.Append("AND sup.accessStatus = @accessStatus");
            }
            else
            {
                query.Append("AND sup.accessStatus = 1");
            }
            return query.ToString();
        }

        /// <summary>
        /// True when the single-row select built by GetBasicTopSelect returns any row for this unit
        /// id; the row's contents are not inspected.
        /// </summary>
        public bool ExistsInUnit(Guid unitId)
        {
            string sqlSelect = GetBasicTopSelect(false, "p.unitFk = @unitId", "1");

            using (IDbCommand cmd = GetCommand(sqlSelect))
            {
                IDbCommandExtensions.AddParameterWithValue(cmd, "@unitId", DbType.Guid, unitId);

                return doSelectOneQuery(cmd) != null;
            }
        }

        /// <summary>
        /// Returns every patient in one unit, with includeDeleted forwarded to GetStandardSelect.
        /// </summary>
        public List<Patient_rowdata> SelectByUnit(Guid unitId, bool includeDeleted)
        {
            string sqlSelect = GetStandardSelect(includeDeleted, "unitFk = @unitId");

            using (IDbCommand cmd = GetCommand(sqlSelect))
            {
                IDbCommandExtensions.AddParameterWithValue(cmd, "@unitId", DbType.Guid, unitId);

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Ids of all non-deleted patients, read by a callback that collects the first column as a
        /// Guid instead of going through ReadRows. No user visibility filter applies here.
        /// </summary>
        public IReadOnlyList<Guid> SelectPatientIds()
        {
            using (IDbCommand cmd = GetCommand("select id from patient where isDeleted = 0"))
            {
                return doSelectQuery(cmd, reader =>
                {
                    var results = new List<Guid>();
                    while (reader.Read())
                    {
                        results.Add(reader.GetGuid(0));
                    }
                    return results;
                });
            }
        }

        /// <summary>
        /// Follows the merge chain from patientId. The recursive CTE starts with log rows whose
        /// source is this patient, then keeps adding rows whose source is a target already found.
        /// Example: A merged into B, then B into C, collects A→B and B→C, and the target of the row
        /// with the latest serverChangeDate, C, is returned. The choice rests on that date, not on
        /// position in the chain. A patient never merged as a source produces no row.
        /// </summary>
        public Guid? FindMergedPatientTargetPatientId(Guid patientId)
        {
            var sqlSelect = @";with cteMergedPatients as
                    (
	                    select id, sourcePatientFk, targetPatientFk, serverChangeDate
                      from PatientMergeLog
                      where sourcePatientFk = @patientId
	                    union all
	                    select a.id, a.sourcePatientFk, a.targetPatientFk, a.serverChangeDate
                      from PatientMergeLog a
                      join cteMergedPatients c on a.sourcePatientFk = c.targetPatientFk
                    )
                    select top 1 targetPatientFk from cteMergedPatients order by serverChangeDate desc";

            using (var cmd = GetCommand(sqlSelect))
            {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);

                return (Guid?) DoScalarQuery(cmd);
            }
        }

        /// <summary>
        /// Matches the ORDER BY that SelectAllVisibleToUser appends, so both list patients by last
        /// name, first name, then domainId.
        /// </summary>
        protected override string GetGeneralOrderByString()
        {
            return " order by lastname, firstname, domainId";
        }

        public Patient_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            // A null clock falls back to SystemClock.Instance.
            this.clock = clock ?? SystemClock.Instance;
        }

        /// <summary>
        /// Inserts one Patient row from every listed field. serverChangeDate is overwritten on the
        /// passed row before writing, so the caller's object holds the stamped value afterwards.
        /// modSyncState is not in the column list, so its stored value does not come from the row.
        /// </summary>
        public void insert(Patient_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            string sqlInsert = "insert [Patient] (id, [firstName], [middleName], [lastName], [isDeleted], [dateOfBirth], [addressStreet], [addressSuburb], [addressCity], [addressState], [addressPostcode], [addressCountry], [workPhone], [homePhone], [mobilePhone], [serverChangeDate], [unitFk], [domainId], [lastCentralChangeDate], [accessCode], [assignedToUnitDate]) values(@id, @firstName, @middleName, @lastName, @isDeleted, @dateOfBirth, @addressStreet, @addressSuburb, @addressCity, @addressState, @addressPostcode, @addressCountry, @workPhone, @homePhone, @mobilePhone, @serverChangeDate, @unitFk, @domainId, @lastCentralChangeDate, @accessCode, @assignedToUnitDate)";

            using (IDbCommand cmd = GetCommand(sqlInsert))
            {
                IDbCommandExtensions.AddParameterWithValue(cmd, "@id", DbType.Guid, row.id);
                IDbCommandExtensions.AddParameterWithValue(cmd, "@firstName", DbType.String, nullForNothing(row.firstName));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@middleName", DbType.String, nullForNothing(row.middleName));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@lastName", DbType.String, nullForNothing(row.lastName));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@dateOfBirth", DbType.DateTime, nullForNothing(row.dateOfBirth));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressStreet", DbType.String, nullForNothing(row.addressStreet));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressSuburb", DbType.String, nullForNothing(row.addressSuburb));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressCity", DbType.String, nullForNothing(row.addressCity));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressState", DbType.String, nullForNothing(row.addressState));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressPostcode", DbType.String, nullForNothing(row.addressPostcode));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressCountry", DbType.String, nullForNothing(row.addressCountry));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@workPhone", DbType.String, nullForNothing(row.workPhone));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@homePhone", DbType.String, nullForNothing(row.homePhone));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@mobilePhone", DbType.String, nullForNothing(row.mobilePhone));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                IDbCommandExtensions.AddParameterWithValue(cmd, "@unitFk", DbType.Guid, nullForNothing(row.unitFk));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@domainId", DbType.String, nullForNothing(row.domainId));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@accessCode", DbType.String, nullForNothing(row.accessCode));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@assignedToUnitDate", DbType.DateTime, nullForNothing(row.assignedToUnitDate));

                DoQuery(cmd);
            }
        }

        public void update(Patient_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Overwrites every listed column of the row with this id and stamps serverChangeDate
            // on both the row and the table; if no row has the id, nothing changes. The current
            // stored serverChangeDate is not compared before writing.
            string sqlUpdate = "update [Patient] set [firstName] = @firstName, [middleName] = @middleName, [lastName] = @lastName, [isDeleted] = @isDeleted, [dateOfBirth] = @dateOfBirth, [addressStreet] = @addressStreet, [addressSuburb] = @addressSuburb, [addressCity] = @addressCity, [addressState] = @addressState, [addressPostcode] = @addressPostcode, [addressCountry] = @addressCountry, [workPhone] = @workPhone, [homePhone] = @homePhone, [mobilePhone] = @mobilePhone, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [unitFk] = @unitFk, [domainId] = @domainId, [lastCentralChangeDate] = @lastCentralChangeDate, [accessCode] = @accessCode, [assignedToUnitDate] = @assignedToUnitDate  where id = @id";

            using (IDbCommand cmd = GetCommand(sqlUpdate))
            {
                IDbCommandExtensions.AddParameterWithValue(cmd, "@id", DbType.Guid, row.id);
                IDbCommandExtensions.AddParameterWithValue(cmd, "@firstName", DbType.String, nullForNothing(row.firstName));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@middleName", DbType.String, nullForNothing(row.middleName));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@lastName", DbType.String, nullForNothing(row.lastName));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@dateOfBirth", DbType.DateTime, nullForNothing(row.dateOfBirth));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressStreet", DbType.String, nullForNothing(row.addressStreet));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressSuburb", DbType.String, nullForNothing(row.addressSuburb));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressCity", DbType.String, nullForNothing(row.addressCity));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressState", DbType.String, nullForNothing(row.addressState));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressPostcode", DbType.String, nullForNothing(row.addressPostcode));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@addressCountry", DbType.String, nullForNothing(row.addressCountry));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@workPhone", DbType.String, nullForNothing(row.workPhone));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@homePhone", DbType.String, nullForNothing(row.homePhone));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@mobilePhone", DbType.String, nullForNothing(row.mobilePhone));
                // Only 2 is kept as it is; any other value is stored as 1. Example: 0 becomes 1, 2
                // stays 2, 3 becomes 1.
                IDbCommandExtensions.AddParameterWithValue(cmd, "@modSyncState", DbType.Int32, (row.modSyncState == 2 ? 2 : 1));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                IDbCommandExtensions.AddParameterWithValue(cmd, "@unitFk", DbType.Guid, nullForNothing(row.unitFk));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@domainId", DbType.String, nullForNothing(row.domainId));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@accessCode", DbType.String, nullForNothing(row.accessCode));
                IDbCommandExtensions.AddParameterWithValue(cmd, "@assignedToUnitDate", DbType.DateTime, nullForNothing(row.assignedToUnitDate));

                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Maps each reader row to a Patient_rowdata. Ordinals are looked up once by name before
        /// the loop, so any SELECT feeding this must return all of these columns under these names,
        /// as standardColumns does, while their order does not matter. id, modSyncState and
        /// serverChangeDate go to the constructor; nullable text columns become null.
        /// </summary>
        protected override List<Patient_rowdata> ReadRows(IDataReader reader)
        {
            List<Patient_rowdata> results = new List<Patient_rowdata>();
            int ord_id = reader.GetOrdinal("id");
            int ord_firstName = reader.GetOrdinal("firstName");
            int ord_middleName = reader.GetOrdinal("middleName");
            int ord_lastName = reader.GetOrdinal("lastName");
            int ord_isDeleted = reader.GetOrdinal("isDeleted");
            int ord_dateOfBirth = reader.GetOrdinal("dateOfBirth");
            int ord_addressStreet = reader.GetOrdinal("addressStreet");
            int ord_addressSuburb = reader.GetOrdinal("addressSuburb");
            int ord_addressCity = reader.GetOrdinal("addressCity");
            int ord_addressState = reader.GetOrdinal("addressState");
            int ord_addressPostcode = reader.GetOrdinal("addressPostcode");
            int ord_addressCountry = reader.GetOrdinal("addressCountry");
            int ord_workPhone = reader.GetOrdinal("workPhone");
            int ord_homePhone = reader.GetOrdinal("homePhone");
            int ord_mobilePhone = reader.GetOrdinal("mobilePhone");
            int ord_modSyncState = reader.GetOrdinal("modSyncState");
            int ord_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ord_unitFk = reader.GetOrdinal("unitFk");
            int ord_domainId = reader.GetOrdinal("domainId");
            int ord_lastCentralChangeDate = reader.GetOrdinal("lastCentralChangeDate");
            int ord_accessCode = reader.GetOrdinal("accessCode");
            int ord_assignedToUnitDate = reader.GetOrdinal("assignedToUnitDate");
            while (reader.Read())
            {
                Guid id = reader.GetGuid(ord_id);
                int modSyncState = reader.GetInt32(ord_modSyncState);
                // The stored DateTime is treated as UTC when converted to an Instant.
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ord_serverChangeDate));

                Patient_rowdata row = new Patient_rowdata(id, modSyncState, serverChangeDate);

                if (reader.IsDBNull(ord_firstName))
                {
                    row.firstName = null;
                }
                else
                {
                    row.firstName = reader.GetString(ord_firstName);
                }

                if (reader.IsDBNull(ord_middleName))
                {
                    row.middleName = null;
                }
                else
                {
                    row.middleName = reader.GetString(ord_middleName);
                }

                if (reader.IsDBNull(ord_lastName))
                {
                    row.lastName = null;
                }
                else
                {
                    row.lastName = reader.GetString(ord_lastName);
                }

                row.isDeleted = reader.GetBoolean(ord_isDeleted);

                if (reader.IsDBNull(ord_dateOfBirth))
                {
                    row.dateOfBirth = null;
                }
                else
                {
                    row.dateOfBirth = reader.GetDateTimeUtc(ord_dateOfBirth);
                }

                if (reader.IsDBNull(ord_addressStreet))
                {
                    row.addressStreet = null;
                }
                else
                {
                    row.addressStreet = reader.GetString(ord_addressStreet);
                }

                if (reader.IsDBNull(ord_addressSuburb))
                {
                    row.addressSuburb = null;
                }
                else
                {
                    row.addressSuburb = reader.GetString(ord_addressSuburb);
                }

                if (reader.IsDBNull(ord_addressCity))
                {
                    row.addressCity = null;
                }
                else
                {
                    row.addressCity = reader.GetString(ord_addressCity);
                }

                if (reader.IsDBNull(ord_addressState))
                {
                    row.addressState = null;
                }
                else
                {
                    row.addressState = reader.GetString(ord_addressState);
                }

                if (reader.IsDBNull(ord_addressPostcode))
                {
                    row.addressPostcode = null;
                }
                else
                {
                    row.addressPostcode = reader.GetString(ord_addressPostcode);
                }

                if (reader.IsDBNull(ord_addressCountry))
                {
                    row.addressCountry = null;
                }
                else
                {
                    row.addressCountry = reader.GetString(ord_addressCountry);
                }

                if (reader.IsDBNull(ord_workPhone))
                {
                    row.workPhone = null;
                }
                else
                {
                    row.workPhone = reader.GetString(ord_workPhone);
                }

                if (reader.IsDBNull(ord_homePhone))
                {
                    row.homePhone = null;
                }
                else
                {
                    row.homePhone = reader.GetString(ord_homePhone);
                }

                if (reader.IsDBNull(ord_mobilePhone))
                {
                    row.mobilePhone = null;
                }
                else
                {
                    row.mobilePhone = reader.GetString(ord_mobilePhone);
                }

                // unitFk, isDeleted and accessCode are read without an IsDBNull check; GetGuid,
                // GetBoolean and GetString throw on a NULL value, so these columns must hold
                // values for every row read.
                row.unitFk = reader.GetGuid(ord_unitFk);

                if (reader.IsDBNull(ord_domainId))
                {
                    row.domainId = null;
                }
                else
                {
                    row.domainId = reader.GetString(ord_domainId);
                }

                row.lastCentralChangeDate = reader.GetDateTimeUtc(ord_lastCentralChangeDate);
                row.accessCode = reader.GetString(ord_accessCode);
                row.assignedToUnitDate = reader.GetDateTimeUtc(ord_assignedToUnitDate);

                results.Add(row);
            }
            return results;
        }

        protected override string tableName
        {
            get
            {
                return "[Patient]";
            }
        }

        /// <summary>
        /// The alias must stay "[p]": the builder text, the EXISTS clause and standardColumns all
        /// refer to Patient as p.
        /// </summary>
        protected override string tableNameAlias
        {
            get
            {
                return "[p]";
            }
        }

        /// <summary>
        /// The exact column set ReadRows looks up by name; a column removed here makes GetOrdinal
        /// throw when the rows are read.
        /// </summary>
        protected override string standardColumns
        {
            get
            {
                return " [p].[id], [p].[firstName], [p].[middleName], [p].[lastName], [p].[isDeleted], [p].[dateOfBirth], [p].[addressStreet], [p].[addressSuburb], [p].[addressCity], [p].[addressState], [p].[addressPostcode], [p].[addressCountry], [p].[workPhone], [p].[homePhone], [p].[mobilePhone], [p].[modSyncState], [p].[serverChangeDate], [p].[unitFk], [p].[domainId], [p].[lastCentralChangeDate], [p].[accessCode], [p].[assignedToUnitDate] ";
            }
        }

        /// <summary>
        /// Marks Patient as soft-deleted for the base class; queries in this class filter on
        /// isDeleted instead of expecting deleted rows to be gone.
        /// </summary>
        protected override bool isSoftDelete
        {
            get
            {
                return true;
            }
        }
    }
}
