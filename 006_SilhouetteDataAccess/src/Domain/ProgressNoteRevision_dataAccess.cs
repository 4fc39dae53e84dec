using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;
using Silhouette.DataAccess.Extensions;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// This is an abstract class that should be sub-classed to create methods for performing
	/// queries against the ProgressNoteRevision table.<br />
	/// Do not edit ProgressNoteRevision_dataAccess.cs as it will be overwritten.<br />
	/// Edit the partial class ProgressNoteRevision_dataAccess instead,
	/// add new methods in the file DataAccess/ProgressNoteRevision_dataAccess.cs.
	/// </summary>
	internal abstract class ProgressNoteRevision_dataAccess : DataAccessBase<ProgressNoteRevision_rowdata>
	{
		/// <summary>
		/// Adding these for some of the more reusable columns and for readRows().
		/// Everything else being added to standardColumns in partial class should be
		/// in the same order in the integer constants for the column names and in readRows.
		/// Hard-coding it here for ease-of-use, but this could/should be changed to
		/// being defined in both cs and SQL so they're 'checked'/'standardised'
		/// so if a column is renamed it's easier to spot in a find/replace all or a compile time/runtime error
		/// </summary>
		private const string ColumnNamePatientFk = "patientFk";
		private const string ColumnNameCreatedInUnitFk = "createdInUnitFk";

		/// <summary>
		/// We allow custom select (i.e. including extra columns to allow us to populate
		/// "additional" properties i.e. those that aren't directly in the database.
		/// In this instance, we need to check if this flag is enabled to populate those additional
		/// properties.
		/// </summary>
		private readonly bool useCustomStandardSelect = true;

		/// <summary>
		/// Used to compute the GeneratedDate property from the stored generated date and time zone.
		/// </summary>
		private readonly IDateTimeZoneProvider timeZoneProvider;
		private readonly IClock clock;

		public ProgressNoteRevision_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider timeZoneProvider, IClock clock = null) : this(dataAccess, clock)
		{
			this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
		}

		public ProgressNoteRevision_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
			this.timeZoneProvider = DateTimeZoneProviders.Tzdb;
		}
		
		/// <summary>
		/// This function is a copy of the base version, but with a single change to use the custom
		/// standard select.
		/// </summary>
		protected override string GetStandardSelect(bool returnDeletedRows, string whereClause)
		{
			if (useCustomStandardSelect)
			{
				return GetCustomStandardSelect(returnDeletedRows, whereClause);
			}
			else
			{
				return base.GetStandardSelect(returnDeletedRows, whereClause);
			}
		}

		protected string GetCustomStandardSelect(bool returnDeletedRows, string whereClause, string extraTableJoins = null)
		{
			var queryBuilder = new System.Text.StringBuilder();
			queryBuilder.AppendFormat("SELECT {0}, pn.{1}, pn.{2} FROM {3} {4}", standardColumns, ColumnNamePatientFk, ColumnNameCreatedInUnitFk, tableName, tableNameAlias);
			queryBuilder.AppendFormat(" INNER JOIN ProgressNote pn ON pn.id = {0}.progressNoteFk ", tableNameAlias);
			if (!String.IsNullOrEmpty(extraTableJoins))
			{
				queryBuilder.Append(" ");
				queryBuilder.Append(extraTableJoins);
				queryBuilder.Append(" ");
			}
			if (!String.IsNullOrEmpty(whereClause))
			{
				queryBuilder.Append("WHERE " + whereClause);
			}
			else
			{
				queryBuilder.Append("WHERE 1=1");
			}
			if (!returnDeletedRows)
			{
				queryBuilder.AppendFormat(" AND {0}.isDeleted = 0 AND pn.isDeleted = 0", tableNameAlias);
			}
			//use default sort order
			queryBuilder.AppendFormat(" ORDER BY {0}.generatedDate DESC", tableNameAlias);

			return queryBuilder.ToString();
		}

        /// <summary>
        /// Returns all the latest progress note revisions for a certain patient.
        /// </summary>
        public List<ProgressNoteRevision_rowdata> SelectByPatient(Guid patientId, ProgressNoteFilter filter)
        {
            var whereClause = $"pn.{ColumnNamePatientFk} = @patientId";

            if (filter == ProgressNoteFilter.CurrentOnly)
            {
                whereClause +=
                    $" AND {tableNameAlias}.revision = (SELECT MAX(pnr2.revision) FROM ProgressNoteRevision pnr2 WHERE pnr2.isDeleted = 0 AND pnr2.progressNoteFk = pn.id)";
            }

            var query = GetCustomStandardSelect(false, whereClause);

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                return doSelectQuery(cmd);
            }
		}

		/// <summary>
        /// Search the Progress Note Revision list for any matching text within the patient details, credentials of the signing
        /// staff member or their assigned unit.
        /// </summary>
        /// <param name="searchText">Text to be used in search, e.g. "bla bla bla"</param>
        /// <param name="offset">Specifies the number of rows to skip before returning results, this is applied before Fetch.</param>
        /// <param name="fetch">Specifies the number of rows to return after the Offset.</param>
        /// <param name="sortExpression">Indicates the sort direction and column to sort the list by.</param>
        /// <param name="user">Information about the authenticated user performing this search, required for access control.</param>
        /// <returns>PaginatedDataset containing a list of ProgressNoteSearchResultRow</returns>
        public PaginatedDataset<ProgressNoteSearchResultRow> Search(string searchText, int offset, int fetch, Silhouette.DataAccess.DataTypes.ProgressNoteSortExpression sortExpression, SilhouetteUserInfo user)
        {
            var sortDescending = sortExpression.SortDirection == Silhouette.DataAccess.DataTypes.SortDirection.Descending;
            var sortField = Enum.GetName(typeof(Silhouette.DataAccess.DataTypes.ProgressNoteSortFieldType), sortExpression.FieldType);

            using (var conn = Database.Instance.GetConnection())
            using (var cmd = conn.Connection.CreateCommand())
            {
                cmd.CommandText = "sp_searchProgressNotes";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.AddParameterWithValue("@SearchText", DbType.String, searchText);
                cmd.AddParameterWithValue("@SortBy", DbType.String, sortField);
                cmd.AddParameterWithValue("@SortDescending", DbType.Int32, sortDescending ? 1 : 0);
                cmd.AddParameterWithValue("@Offset", DbType.Int32, offset);
                cmd.AddParameterWithValue("@Fetch", DbType.Int32, fetch);
                cmd.AddParameterWithValue("@StaffUserId", DbType.Guid, user.StaffUserId);

                using (WrapCommand(cmd))
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return new PaginatedDataset<ProgressNoteSearchResultRow>(Array.Empty<ProgressNoteSearchResultRow>(), 0);
                    }

                    var results = GetResults(reader);
                    var total = results[0].TotalCount;
                    return new PaginatedDataset<ProgressNoteSearchResultRow>(results, total);
                }
            }
        }

        private IReadOnlyList<ProgressNoteSearchResultRow> GetResults(System.Data.SqlClient.SqlDataReader reader)
        {
            var results = new List<ProgressNoteSearchResultRow>();

            var totalCountOrdinal = reader.GetOrdinal("TotalCount");
            var idOrdinal = reader.GetOrdinal("id");
            var domainIdOrdinal = reader.GetOrdinal("domainId");
            var firstNameOrdinal = reader.GetOrdinal("firstName");
            var lastNameOrdinal = reader.GetOrdinal("lastName");
            var progressNoteIdOrdinal = reader.GetOrdinal("progressNoteId");
            var fileNameOrdinal = reader.GetOrdinal("fileName");
            var revisionOrdinal = reader.GetOrdinal("revision");
            var signedByNameOrdinal = reader.GetOrdinal("signedByName");
            var generatedDateOrdinal = reader.GetOrdinal("generatedDate");
            var timeZoneIdOrdinal = reader.GetOrdinal("timeZoneId");

            while (reader.Read())
            {
                var row = new ProgressNoteSearchResultRow
                {
                    TotalCount = reader.GetInt32(totalCountOrdinal),
                    PatientId = reader.GetGuid(idOrdinal),
                    DomainId = reader.GetString(domainIdOrdinal),
                    FirstName = reader.GetString(firstNameOrdinal),
                    LastName = reader.GetString(lastNameOrdinal),
                    ProgressNoteId = reader.GetGuid(progressNoteIdOrdinal),
                    FileName = reader.GetString(fileNameOrdinal),
                    Revision = reader.GetInt16(revisionOrdinal),
                    SignedByName = reader.GetString(signedByNameOrdinal),
                    GeneratedDate = OffsetDateTime.FromDateTimeOffset(reader.GetDateTimeOffset(generatedDateOrdinal)),
                    TimeZoneId = reader.GetString(timeZoneIdOrdinal),
                };

                results.Add(row);
            }

            return results;
        }

        /// <summary>
        /// Returns the revisions of a progress note, optionally leaving out the current (latest) revision.
        /// </summary>
        public List<ProgressNoteRevision_rowdata> SelectByProgressNote(Guid progressNoteId, bool excludeCurrent = false)
        {
            var whereClause = "pnr.progressNoteFk = @progressNoteId";

            if (excludeCurrent)
            {
                whereClause +=
                    $" AND {tableNameAlias}.revision <> (SELECT MAX(pnr2.revision) FROM ProgressNoteRevision pnr2 WHERE pnr2.isDeleted = 0 AND pnr2.progressNoteFk = pn.id)";
            }

            var query = GetCustomStandardSelect(false, whereClause);

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@progressNoteId", DbType.Guid, progressNoteId);
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Returns a single revision of a progress note.
        /// </summary>
        public ProgressNoteRevision_rowdata Select(Guid progressNoteId, int revision)
        {
            var whereClause = "pnr.progressNoteFk = @progressNoteId and pnr.revision = @revision";
            var query = GetCustomStandardSelect(false, whereClause);

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@progressNoteId", DbType.Guid, progressNoteId);
                cmd.AddParameterWithValue("@revision", DbType.Int16, revision);
                return doSelectOneQuery(cmd);
            }
        }

        public void insert(ProgressNoteRevision_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var query = "insert [ProgressNoteRevision] (id, [progressNoteFk], [revision], [generatedDate], [timeZoneId], [fileName], [signedByStaffUserFk], [signedByName], [serverChangeDate], [isDeleted]) values(@id, @progressNoteFk, @revision, @generatedDate, @timeZoneId, @fileName, @signedByStaffUserFk, @signedByName, @serverChangeDate, @isDeleted)";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@progressNoteFk", DbType.Guid, nullForNothing(row.progressNoteFk));
                cmd.AddParameterWithValue("@revision", DbType.Int16, nullForNothing(row.revision));
                cmd.AddParameterWithValue("@generatedDate", DbType.DateTimeOffset, nullForNothing(row.generatedDate));
                cmd.AddParameterWithValue("@timeZoneId", DbType.String, nullForNothing(row.timeZoneId));
                cmd.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
                cmd.AddParameterWithValue("@signedByStaffUserFk", DbType.Guid, nullForNothing(row.signedByStaffUserFk));
                cmd.AddParameterWithValue("@signedByName", DbType.String, nullForNothing(row.signedByName));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(cmd);
            }
        }

        public void update(ProgressNoteRevision_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var query = "update [ProgressNoteRevision] set [progressNoteFk] = @progressNoteFk, [revision] = @revision, [generatedDate] = @generatedDate, [timeZoneId] = @timeZoneId, [fileName] = @fileName, [signedByStaffUserFk] = @signedByStaffUserFk, [signedByName] = @signedByName, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@progressNoteFk", DbType.Guid, nullForNothing(row.progressNoteFk));
                cmd.AddParameterWithValue("@revision", DbType.Int16, nullForNothing(row.revision));
                cmd.AddParameterWithValue("@generatedDate", DbType.DateTimeOffset, nullForNothing(row.generatedDate));
                cmd.AddParameterWithValue("@timeZoneId", DbType.String, nullForNothing(row.timeZoneId));
                cmd.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
                cmd.AddParameterWithValue("@signedByStaffUserFk", DbType.Guid, nullForNothing(row.signedByStaffUserFk));
                cmd.AddParameterWithValue("@signedByName", DbType.String, nullForNothing(row.signedByName));
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(cmd);
            }
        }

        protected override List<ProgressNoteRevision_rowdata> ReadRows(IDataReader reader)
        {
            var rows = new List<ProgressNoteRevision_rowdata>();

            var idOrdinal = reader.GetOrdinal("id");
            var progressNoteFkOrdinal = reader.GetOrdinal("progressNoteFk");
            var revisionOrdinal = reader.GetOrdinal("revision");
            var generatedDateOrdinal = reader.GetOrdinal("generatedDate");
            var timeZoneIdOrdinal = reader.GetOrdinal("timeZoneId");
            var fileNameOrdinal = reader.GetOrdinal("fileName");
            var signedByStaffUserFkOrdinal = reader.GetOrdinal("signedByStaffUserFk");
            var signedByNameOrdinal = reader.GetOrdinal("signedByName");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");

            var additionalOrdinals = new List<Tuple<string, int>>();
            ReadRowOrdinals(reader, additionalOrdinals);

            while (reader.Read())
            {
                var id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

                var row = new ProgressNoteRevision_rowdata(id, modSyncState, serverChangeDate);
                row.progressNoteFk = reader.GetGuid(progressNoteFkOrdinal);
                row.revision = reader.GetInt16(revisionOrdinal);
                row.generatedDate = reader.GetDateTimeOffset(generatedDateOrdinal);
                row.timeZoneId = reader.GetString(timeZoneIdOrdinal);
                row.fileName = reader.GetString(fileNameOrdinal);
                row.signedByStaffUserFk = reader.GetGuid(signedByStaffUserFkOrdinal);
                row.signedByName = reader.GetString(signedByNameOrdinal);
                row.isDeleted = reader.GetBoolean(isDeletedOrdinal);

                ReadAdditionalProperties(reader, row, additionalOrdinals);
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// Collects the ordinals of the extra columns from the custom select; if they are not present none are read.
        /// </summary>
        private void ReadRowOrdinals(IDataReader reader, List<Tuple<string, int>> ordinalList)
        {
            try
            {
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNamePatientFk));
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameCreatedInUnitFk));
            }
            catch (IndexOutOfRangeException)
            {
                ordinalList.Clear();
            }
        }

        private void ReadAdditionalProperties(IDataReader reader, ProgressNoteRevision_rowdata row, List<Tuple<string, int>> ordinalList)
        {
            row.GeneratedDate = DateHelper.FromDatabase(timeZoneProvider, row.generatedDate, row.timeZoneId);

            foreach (var ordinal in ordinalList)
            {
                switch (ordinal.Item1)
                {
                    case ColumnNamePatientFk:
                        row.PatientId = reader.GetGuid(ordinal.Item2);
                        break;
                    case ColumnNameCreatedInUnitFk:
                        row.CreatedInUnitId = reader.GetGuid(ordinal.Item2);
                        break;
                }
            }
        }

        protected override string tableName
        {
            get { return "[ProgressNoteRevision]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[pnr]"; }
        }

        protected override string standardColumns
        {
            get { return " [pnr].[id], [pnr].[progressNoteFk], [pnr].[revision], [pnr].[generatedDate], [pnr].[timeZoneId], [pnr].[fileName], [pnr].[signedByStaffUserFk], [pnr].[signedByName], [pnr].[modSyncState], [pnr].[serverChangeDate], [pnr].[isDeleted] "; }
        }

        protected override bool isSoftDelete
        {
            get { return true; }
        }
    }
}
