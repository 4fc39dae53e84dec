/*
 * Maps rows of the MessageAttributeAttributeFile, MessageAttribute and Message tables to row
 * objects and back, with one abstract data access class per table built on DataAccessBase. Each
 * class builds insert and update SQL by hand, binds every column as a typed parameter and runs it
 * through the base class. Before either call sends any SQL, the injected clock stamps
 * serverChangeDate on the caller's row. ReadRows turns a reader into row objects, and the table
 * name, alias, column list and soft-delete flag are overrides that tell the base class how to
 * build its own queries. Message adds patient-scoped paging, counting and a messageId lookup.
 */
namespace Silhouette.DataAccess.Domain {
	using Silhouette.DataAccess.Framework;
	using Silhouette.DataAccess.Extensions;
	using Silhouette.DataAccess.Domain.RowClasses;
	using System;

	#region relations

	#region generated
	/// <summary>
	/// Data access for the link table that pairs a message attribute with an attribute file; the
	/// row type's key, sync state and change date go through its constructor and the other columns
	/// are plain properties.
	/// </summary>
	internal abstract class MessageAttributeAttributeFile_dataAccess : DataAccessBase<MessageAttributeAttributeFile_rowdata> {
		/// <summary>
		/// Source of serverChangeDate for insert and update; injecting a fixed clock makes those
		/// stamps predictable in tests.
		/// </summary>
		private readonly NodaTime.IClock clock;


        /// <summary>
        /// Create a new data access instance
        /// </summary>
        /// <param name="dataAccess">The active (transactional) connection to use</param>
        /// <param name="clock">Optional system clock to inject.  Defaults to <see cref="NodaTime.SystemClock"/> if not specified.</param>
		public MessageAttributeAttributeFile_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
			: base(dataAccess) {
			// A null argument falls back to the process-wide system clock, so callers can pass
			// only the connection.
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

        /// <summary>
        /// Insert a row into the MessageAttributeAttributeFile table.
        /// </summary>
		public void insert(MessageAttributeAttributeFile_rowdata row) {
			// The timestamp is written onto the caller's row before the SQL runs, so the row keeps
			// the new value even if the query then fails; truncating it keeps the in-memory value
			// in line with what the DateTime column stores.
			row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is not in this column list; it is first written by update.
			String query = @"insert [MessageAttributeAttributeFile] (id, [messageAttributeFk], [attributeFileFk], [isDeleted], [serverChangeDate]) values(@id, @messageAttributeFk, @attributeFileFk, @isDeleted, @serverChangeDate)";
			using (var command = this.GetCommand(query)) {
				command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
				// Each nullable field goes through nullForNothing before binding; id and
				// serverChangeDate are bound directly because both always have a value here.
				command.AddParameterWithValue("@messageAttributeFk", System.Data.DbType.Guid, nullForNothing(row.messageAttributeFk));
				command.AddParameterWithValue("@attributeFileFk", System.Data.DbType.Guid, nullForNothing(row.attributeFileFk));
				command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
				// The Instant is turned back into a UTC DateTime because the parameter is bound as
				// DbType.DateTime.
				command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				this.DoQuery(command);
			}
		}
        /// <summary>
        /// Update a row in the MessageAttributeAttributeFile table.
        /// </summary>
		public void update(MessageAttributeAttributeFile_rowdata row) {
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
			// Every column except id is overwritten, so the row passed in must hold the full
			// current state, not just the changed fields.
			String query = @"update [MessageAttributeAttributeFile] set [messageAttributeFk] = @messageAttributeFk, [attributeFileFk] = @attributeFileFk, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
			using (var command = this.GetCommand(query)) {
				command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
				command.AddParameterWithValue("@messageAttributeFk", System.Data.DbType.Guid, nullForNothing(row.messageAttributeFk));
				command.AddParameterWithValue("@attributeFileFk", System.Data.DbType.Guid, nullForNothing(row.attributeFileFk));
				command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
				// A row still marked New stays New and any other value is stored as Changed; for
				// example a row read with Changed or any other non-New state is written back as
				// Changed.
				command.AddParameterWithValue("@modSyncState", System.Data.DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				this.DoQuery(command);
			}
		}
		/// <summary>
		/// Column ordinals are resolved once before the loop, so a result set missing any of these
		/// names fails at the first GetOrdinal call rather than partway through the rows.
		/// </summary>
		protected override System.Collections.Generic.List<MessageAttributeAttributeFile_rowdata> ReadRows(System.Data.IDataReader reader) {
			var list = new System.Collections.Generic.List<MessageAttributeAttributeFile_rowdata>();
			var idOrdinal = reader.GetOrdinal("id");
			var messageAttributeFkOrdinal = reader.GetOrdinal("messageAttributeFk");
			var attributeFileFkOrdinal = reader.GetOrdinal("attributeFileFk");
			var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var joinedData = new System.Collections.Generic.List<Tuple<String,int>>();
			// An empty result set skips the loop and returns an empty list, never null.
			while (reader.Read()) {
				var itemIdFromDataReader = reader.GetGuid(idOrdinal);
				var syncState = reader.GetInt32(modSyncStateOrdinal);
                var verDate = reader.GetDateTime(serverChangeDateOrdinal);

                var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				// Key, sync state and change date go through the constructor; the reader's
				// DateTime is taken as UTC when converted to an Instant.
				var item = new MessageAttributeAttributeFile_rowdata(itemIdFromDataReader, syncState, verDate.ToInstantFromUtc());
				// These columns are read with no IsDBNull check, so they are expected to be
				// non-null in every row this reader returns.
				item.messageAttributeFk = reader.GetGuid(messageAttributeFkOrdinal);
				item.attributeFileFk = reader.GetGuid(attributeFileFkOrdinal);
				item.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				list.Add(item);
			}
			return list;
        }

	    /// <summary>
	    /// Bracketed table name for the base class to use when it builds its own SQL.
	    /// </summary>
	    protected override string tableName {
	        get {
	            return "[MessageAttributeAttributeFile]";
	        }
	    }

	    /// <summary>
	    /// Alias that must match the prefix used in standardColumns, or the base class's generated
	    /// SELECT would reference an unknown alias.
	    /// </summary>
	    protected override string tableNameAlias {
	        get {
	            return "[maaf]";
	        }
	    }

	    /// <summary>
	    /// Column list selected by the base class; it must include every name ReadRows looks up,
	    /// including modSyncState and serverChangeDate.
	    /// </summary>
	    protected override string standardColumns {
	        get {
	            return @" [maaf].[id], [maaf].[messageAttributeFk], [maaf].[attributeFileFk], [maaf].[isDeleted], [maaf].[modSyncState], [maaf].[serverChangeDate] ";
	        }
	    }

	    /// <summary>
	    /// Tells the base class that rows of this table are flagged through isDeleted.
	    /// </summary>
	    protected override bool isSoftDelete {
	        get {
                return true;
	        }
	    }
    }
	#endregion
	#endregion

	#region tables

	#region generated
	/// <summary>
	/// Data access for message attributes, each tying an attribute type to a message with a string
	/// value; the pattern is the same as the link table above.
	/// </summary>
	internal abstract class MessageAttribute_dataAccess : DataAccessBase<MessageAttribute_rowdata> {
		private readonly NodaTime.IClock clock;


        /// <summary>
        /// Create a new data access instance
        /// </summary>
        /// <param name="dataAccess">The active (transactional) connection to use</param>
        /// <param name="clock">Optional system clock to inject.  Defaults to <see cref="NodaTime.SystemClock"/> if not specified.</param>
		public MessageAttribute_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
			: base(dataAccess) {
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

        /// <summary>
        /// Insert a row into the MessageAttribute table.
        /// </summary>
		public void insert(MessageAttribute_rowdata row) {
			row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
			// Unlike the link table, serverChangeDate comes before isDeleted here, and the
			// parameter bindings below follow the same order.
			String query = @"insert [MessageAttribute] (id, [attributeTypeFk], [messageFk], [value], [serverChangeDate], [isDeleted]) values(@id, @attributeTypeFk, @messageFk, @value, @serverChangeDate, @isDeleted)";
			using (var command = this.GetCommand(query)) {
				command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
				command.AddParameterWithValue("@attributeTypeFk", System.Data.DbType.Guid, nullForNothing(row.attributeTypeFk));
				command.AddParameterWithValue("@messageFk", System.Data.DbType.Guid, nullForNothing(row.messageFk));
				command.AddParameterWithValue("@value", System.Data.DbType.String, nullForNothing(row.value));
				command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
				this.DoQuery(command);
			}
		}
        /// <summary>
        /// Update a row in the MessageAttribute table.
        /// </summary>
		public void update(MessageAttribute_rowdata row) {
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
			String query = @"update [MessageAttribute] set [attributeTypeFk] = @attributeTypeFk, [messageFk] = @messageFk, [value] = @value, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using (var command = this.GetCommand(query)) {
				command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
				command.AddParameterWithValue("@attributeTypeFk", System.Data.DbType.Guid, nullForNothing(row.attributeTypeFk));
				command.AddParameterWithValue("@messageFk", System.Data.DbType.Guid, nullForNothing(row.messageFk));
				command.AddParameterWithValue("@value", System.Data.DbType.String, nullForNothing(row.value));
				// Same New-or-Changed rule as the other tables: New is preserved, anything else
				// becomes Changed.
				command.AddParameterWithValue("@modSyncState", System.Data.DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
				this.DoQuery(command);
			}
		}
		/// <summary>
		/// Reads attribute rows in the same way as the other ReadRows overrides, resolving all
		/// ordinals first and then one object per reader row.
		/// </summary>
		protected override System.Collections.Generic.List<MessageAttribute_rowdata> ReadRows(System.Data.IDataReader reader) {
			var list = new System.Collections.Generic.List<MessageAttribute_rowdata>();
			var idOrdinal = reader.GetOrdinal("id");
			var attributeTypeFkOrdinal = reader.GetOrdinal("attributeTypeFk");
			var messageFkOrdinal = reader.GetOrdinal("messageFk");
			var valueOrdinal = reader.GetOrdinal("value");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			var joinedData = new System.Collections.Generic.List<Tuple<String,int>>();
			while (reader.Read()) {
				var itemIdFromDataReader = reader.GetGuid(idOrdinal);
				var syncState = reader.GetInt32(modSyncStateOrdinal);
                var verDate = reader.GetDateTime(serverChangeDateOrdinal);

                var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				var item = new MessageAttribute_rowdata(itemIdFromDataReader, syncState, verDate.ToInstantFromUtc());
				item.attributeTypeFk = reader.GetGuid(attributeTypeFkOrdinal);
				item.messageFk = reader.GetGuid(messageFkOrdinal);
				// value is read with GetString and no null check, so a NULL in this column is not
				// turned into a null string here.
				item.value = reader.GetString(valueOrdinal);
				item.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				list.Add(item);
			}
			return list;
        }

	    protected override string tableName {
	        get {
	            return "[MessageAttribute]";
	        }
	    }

	    protected override string tableNameAlias {
	        get {
	            return "[ma]";
	        }
	    }

	    protected override string standardColumns {
	        get {
	            // The alias [ma] prefixes every column so these names stay distinct if the base
	            // class joins other tables.
	            return @" [ma].[id], [ma].[attributeTypeFk], [ma].[messageFk], [ma].[value], [ma].[modSyncState], [ma].[serverChangeDate], [ma].[isDeleted] ";
	        }
	    }

	    /// <summary>
	    /// Soft-delete flag for the base class, as for the other two tables.
	    /// </summary>
	    protected override bool isSoftDelete {
	        get {
                return true;
	        }
	    }
    }
	#endregion
	#endregion

	#region tables

	#region generated
	/// <summary>
	/// Data access for messages, adding patient-scoped queries on top of the generated insert,
	/// update and read code.
	/// </summary>
	internal abstract class Message_dataAccess : DataAccessBase<Message_rowdata> {
		private readonly NodaTime.IClock clock;

        /// <summary>
        /// Pages through one patient's non-deleted messages in a given state, sorted by the chosen
        /// field and direction; offset and fetch are passed on to AddPagingParameters.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Message_rowdata> SelectByPatient(System.Guid patientId, Silhouette.DataAccess.DataTypes.MessageStatus status, 
                                                                                          Silhouette.DataAccess.DataTypes.MessageSortField sortField, Silhouette.DataAccess.DataTypes.SortDirection sortDirection,
                                                                                          int offset, int fetch) {

            // The ORDER BY text is built from the enum alone, so no caller text reaches the SQL;
            // for example CreatedDate with Descending gives "[m].creationDate DESC".
            var orderByClause = string.Empty;
            switch (sortField)
            {
                case Silhouette.DataAccess.DataTypes.MessageSortField.CreatedDate:
                    orderByClause += tableNameAlias + ".creationDate";
                    break;
                case Silhouette.DataAccess.DataTypes.MessageSortField.MessageId:
                    orderByClause += tableNameAlias + ".messageId";
                    break;
                // Any other sort field leaves the clause empty, so no column name is added.
                default:
                    break;
            }

            if (sortDirection == Silhouette.DataAccess.DataTypes.SortDirection.Descending)
            {
                orderByClause += " DESC";
            }

            // false selects full columns and adds the paging clause built from orderByClause.
            var query = this.BuildSelectByPatientQuery(false, orderByClause);

			// patientId and status are bound in the same order the placeholders appear in the
			// WHERE clause; the paging parameters are added after them.
			using (var cmd = this.GetCommand(query)) {
				cmd.AddParameterWithValue("@patientId", System.Data.DbType.Guid, patientId);
				cmd.AddParameterWithValue("@status",    System.Data.DbType.Int32,  (int)status);
				this.AddPagingParameters(cmd, offset, fetch);
				return this.doSelectQuery(cmd);
			}
        }

        /// <summary>
        /// Counts the same rows SelectByPatient pages over, with the same three WHERE conditions
        /// but no ordering or paging, so callers can work out the page count.
        /// </summary>
        public int CountForPatient(System.Guid patientId, Silhouette.DataAccess.DataTypes.MessageStatus status) {
            var query = this.BuildSelectByPatientQuery(true);
            using (var cmd = this.GetCommand(query)) {
                cmd.AddParameterWithValue("@patientId", System.Data.DbType.Guid, patientId);
                cmd.AddParameterWithValue("@status",    System.Data.DbType.Int32, (int)status);
                // The scalar from the count query is cast straight to int.
                return (int)this.DoScalarQuery(cmd);
            }
        }

        /// <summary>
        /// Checks whether a non-deleted message already has this messageId; a soft-deleted message
        /// with the same id reads as absent.
        /// </summary>
        public bool IsMessageIdPresent(string messageId) {
            var query = this.BuildCountByMessageIdQuery();
            using (var cmd = this.GetCommand(query)) {
                cmd.AddParameterWithValue("@messageId",    System.Data.DbType.String,  messageId);
                // Any count above zero means present, so duplicate ids still return true.
                return (int)this.DoScalarQuery(cmd) > 0;
            }
        }


        /// <summary>
        /// Shared WHERE builder for the list and count queries; countOnly picks the count prefix
        /// and drops paging, since paging a single count row would not make sense.
        /// </summary>
        private string BuildSelectByPatientQuery(bool countOnly, string orderBy = "") {

            var selectColumns = countOnly ? this.GetBasicCount() : this.GetBasicSelect();

            var sb = new System.Text.StringBuilder(selectColumns);
            sb.Append(@" WHERE ");
            // The verbatim strings carry a line break and indentation into the SQL, which the
            // database reads as ordinary whitespace between the conditions.
            sb.Append(this.tableNameAlias).Append(@".patientFk = @patientId
                    AND ");
            sb.Append(this.tableNameAlias).Append(@".state = @status
                    AND ");
            // Deleted rows are filtered out here in the SQL, because this query is built by hand
            // rather than by the base class.
            sb.Append(this.tableNameAlias).Append(@".isDeleted = 0 ");

            // The page sizing, with its ORDER BY, is only appended for the row query; the count
            // query ends at the WHERE clause.
            if (!countOnly) {
                sb.Append(GetGeneralPageSizing(orderBy));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Count query filtered by messageId and the soft-delete flag; it takes no ordering or
        /// paging.
        /// </summary>
        private string BuildCountByMessageIdQuery() {

            var selectColumns = this.GetBasicCount();
            var sb = new System.Text.StringBuilder(selectColumns);
            sb.Append(@" WHERE ");
            sb.Append(this.tableNameAlias).Append(@".messageId = @messageId AND ");
            sb.Append(this.tableNameAlias).Append(@".isDeleted = 0 ");

            return sb.ToString();
        }
        /// <summary>
        /// Create a new data access instance
        /// </summary>
        /// <param name="dataAccess">The active (transactional) connection to use</param>
        /// <param name="clock">Optional system clock to inject.  Defaults to <see cref="NodaTime.SystemClock"/> if not specified.</param>
		public Message_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
			: base(dataAccess) {
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

        /// <summary>
        /// Insert a row into the Message table.
        /// </summary>
		public void insert(Message_rowdata row) {
			row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
			// Message has the most columns of the three tables; assessmentFk, summary and
			// viewedUserFk are the ones ReadRows treats as nullable.
			String query = @"insert [Message] (id, [messageId], [patientFk], [assessmentFk], [creationDate], [summary], [viewedUserFk], [state], [assessmentTypeVersionFk], [serverChangeDate], [isDeleted]) values(@id, @messageId, @patientFk, @assessmentFk, @creationDate, @summary, @viewedUserFk, @state, @assessmentTypeVersionFk, @serverChangeDate, @isDeleted)";
			using (var command = this.GetCommand(query)) {
				command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
				command.AddParameterWithValue("@messageId", System.Data.DbType.String, nullForNothing(row.messageId));
				command.AddParameterWithValue("@patientFk", System.Data.DbType.Guid, nullForNothing(row.patientFk));
				command.AddParameterWithValue("@assessmentFk", System.Data.DbType.Guid, nullForNothing(row.assessmentFk));
				// creationDate is bound as DateTime through nullForNothing, unlike
				// serverChangeDate, which is converted from an Instant.
				command.AddParameterWithValue("@creationDate", System.Data.DbType.DateTime, nullForNothing(row.creationDate));
				command.AddParameterWithValue("@summary", System.Data.DbType.String, nullForNothing(row.summary));
				command.AddParameterWithValue("@viewedUserFk", System.Data.DbType.Guid, nullForNothing(row.viewedUserFk));
				command.AddParameterWithValue("@state", System.Data.DbType.Int32, nullForNothing(row.state));
				command.AddParameterWithValue("@assessmentTypeVersionFk", System.Data.DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
				command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
				this.DoQuery(command);
			}
		}
        /// <summary>
        /// Update a row in the Message table.
        /// </summary>
		public void update(Message_rowdata row) {
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
			String query = @"update [Message] set [messageId] = @messageId, [patientFk] = @patientFk, [assessmentFk] = @assessmentFk, [creationDate] = @creationDate, [summary] = @summary, [viewedUserFk] = @viewedUserFk, [state] = @state, [assessmentTypeVersionFk] = @assessmentTypeVersionFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using (var command = this.GetCommand(query)) {
				command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
				command.AddParameterWithValue("@messageId", System.Data.DbType.String, nullForNothing(row.messageId));
				command.AddParameterWithValue("@patientFk", System.Data.DbType.Guid, nullForNothing(row.patientFk));
				command.AddParameterWithValue("@assessmentFk", System.Data.DbType.Guid, nullForNothing(row.assessmentFk));
				command.AddParameterWithValue("@creationDate", System.Data.DbType.DateTime, nullForNothing(row.creationDate));
				command.AddParameterWithValue("@summary", System.Data.DbType.String, nullForNothing(row.summary));
				command.AddParameterWithValue("@viewedUserFk", System.Data.DbType.Guid, nullForNothing(row.viewedUserFk));
				command.AddParameterWithValue("@state", System.Data.DbType.Int32, nullForNothing(row.state));
				command.AddParameterWithValue("@assessmentTypeVersionFk", System.Data.DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
				// Same rule as the other tables: a New row stays New and any other sync state is
				// stored as Changed.
				command.AddParameterWithValue("@modSyncState", System.Data.DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
				this.DoQuery(command);
			}
		}
		/// <summary>
		/// Maps message rows; only assessmentFk, summary and viewedUserFk are checked for NULL, and
		/// every other column is read as non-null.
		/// </summary>
		protected override System.Collections.Generic.List<Message_rowdata> ReadRows(System.Data.IDataReader reader) {
			var list = new System.Collections.Generic.List<Message_rowdata>();
			var idOrdinal = reader.GetOrdinal("id");
			var messageIdOrdinal = reader.GetOrdinal("messageId");
			var patientFkOrdinal = reader.GetOrdinal("patientFk");
			var assessmentFkOrdinal = reader.GetOrdinal("assessmentFk");
			var creationDateOrdinal = reader.GetOrdinal("creationDate");
			var summaryOrdinal = reader.GetOrdinal("summary");
			var viewedUserFkOrdinal = reader.GetOrdinal("viewedUserFk");
			var stateOrdinal = reader.GetOrdinal("state");
			var assessmentTypeVersionFkOrdinal = reader.GetOrdinal("assessmentTypeVersionFk");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			var joinedData = new System.Collections.Generic.List<Tuple<String,int>>();
			while (reader.Read()) {
				var itemIdFromDataReader = reader.GetGuid(idOrdinal);
				var syncState = reader.GetInt32(modSyncStateOrdinal);
                var verDate = reader.GetDateTime(serverChangeDateOrdinal);

                var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				var item = new Message_rowdata(itemIdFromDataReader, syncState, verDate.ToInstantFromUtc());
				item.messageId = reader.GetString(messageIdOrdinal);
				item.patientFk = reader.GetGuid(patientFkOrdinal);
                // A NULL foreign key becomes a null Guid? instead of throwing on GetGuid;
                // viewedUserFk below uses the same pattern.
                item.assessmentFk = reader.IsDBNull(assessmentFkOrdinal) ? ((System.Nullable<System.Guid>)(null)) : reader.GetGuid(assessmentFkOrdinal);
                // creationDate is read through the GetDateTimeUtc extension, while
                // serverChangeDate above is read with GetDateTime and then converted.
                item.creationDate = reader.GetDateTimeUtc(creationDateOrdinal);
                // A NULL summary becomes a null string.
                item.summary = reader.IsDBNull(summaryOrdinal) ? null : reader.GetString(summaryOrdinal);
                item.viewedUserFk = reader.IsDBNull(viewedUserFkOrdinal) ? ((System.Nullable<System.Guid>)(null)) : reader.GetGuid(viewedUserFkOrdinal);
				item.state = reader.GetInt32(stateOrdinal);
				// assessmentTypeVersionFk is read without a null check, unlike assessmentFk.
				item.assessmentTypeVersionFk = reader.GetGuid(assessmentTypeVersionFkOrdinal);
				item.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				list.Add(item);
			}
			return list;
        }

	    protected override string tableName {
	        get {
	            return "[Message]";
	        }
	    }

	    /// <summary>
	    /// [m] is also used as the prefix in the hand-built WHERE and ORDER BY clauses above, so
	    /// changing it here changes those queries too.
	    /// </summary>
	    protected override string tableNameAlias {
	        get {
	            return "[m]";
	        }
	    }

	    protected override string standardColumns {
	        get {
	            // Must list every column ReadRows looks up, because a missing name makes
	            // GetOrdinal fail before any row is read.
	            return @" [m].[id], [m].[messageId], [m].[patientFk], [m].[assessmentFk], [m].[creationDate], [m].[summary], [m].[viewedUserFk], [m].[state], [m].[assessmentTypeVersionFk], [m].[modSyncState], [m].[serverChangeDate], [m].[isDeleted] ";
	        }
	    }

	    /// <summary>
	    /// Soft-delete flag for the base class; the hand-built message queries above also filter on
	    /// isDeleted = 0 themselves.
	    /// </summary>
	    protected override bool isSoftDelete {
	        get {
                return true;
	        }
	    }
    }
	#endregion
	#endregion
}
