/*
 * Maps AuthenticationCertificate rows to AuthenticationCertificate_rowdata and back using the
 * DataAccessBase framework. insert and update set serverChangeDate on the caller's row from the
 * injected clock, then build the parameterised statement from it. update also rewrites
 * modSyncState so that a row still marked New stays New and anything else becomes Changed.
 * ReadRows reads every column by name without null checks, including the binary data column
 * through getBytes. The class reports soft delete to the base, and both write paths store the
 * row's isDeleted flag.
 */
using System;
using System.Data;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class AuthenticationCertificate_dataAccess: DataAccessBase<AuthenticationCertificate_rowdata>
	{
        /// <summary>
        /// Supplies the serverChangeDate stamp. The constructor falls back to SystemClock.Instance
        /// when no clock is given.
        /// </summary>
        private readonly IClock clock;

        public AuthenticationCertificate_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }

		public void insert(AuthenticationCertificate_rowdata row)
		{
            // The stamp is stored on the passed row first, so the caller sees the same instant
            // that is written.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // id is taken from the row, not generated here. modSyncState is left out of the
            // columns, so its starting value comes from the table.
            const string sql = "insert [AuthenticationCertificate] (id, [clientCode], [azureClientId], [thumbprint], [subject], [issuedAt], [expiry], [state], [data], [serverChangeDate], [isDeleted]) values(@id, @clientCode, @azureClientId, @thumbprint, @subject, @issuedAt, @expiry, @state, @data, @serverChangeDate, @isDeleted)";
			using( var command = GetCommand(sql) )
			{
				command.AddParameterWithValue( "@id", DbType.Guid, row.id );
				command.AddParameterWithValue( "@clientCode", DbType.String, nullForNothing( row.clientCode ) );
				command.AddParameterWithValue( "@azureClientId", DbType.Guid, nullForNothing( row.azureClientId ) );
				command.AddParameterWithValue( "@thumbprint", DbType.String, nullForNothing( row.thumbprint ) );
				command.AddParameterWithValue( "@subject", DbType.String, nullForNothing( row.subject ) );
				command.AddParameterWithValue( "@issuedAt", DbType.DateTime, nullForNothing( row.issuedAt ) );
				command.AddParameterWithValue( "@expiry", DbType.DateTime, nullForNothing( row.expiry ) );
				// state is written as Int16 and read back with GetInt16, so the column and the row
				// field stay 16-bit.
				command.AddParameterWithValue( "@state", DbType.Int16, nullForNothing( row.state ) );
				command.AddParameterWithValue( "@data", DbType.Binary, nullForNothing( row.data ) );
				command.AddParameterWithValue( "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
				// insert writes whatever isDeleted value the row carries.
				command.AddParameterWithValue( "@isDeleted", DbType.Boolean, nullForNothing( row.isDeleted ) );
				DoQuery(command);
			}
		}

		public void update(AuthenticationCertificate_rowdata row)
		{
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Every column except id is overwritten from the row, so a field left unset on the row
            // object replaces the stored value.
            const string sql = "update [AuthenticationCertificate] set [clientCode] = @clientCode, [azureClientId] = @azureClientId, [thumbprint] = @thumbprint, [subject] = @subject, [issuedAt] = @issuedAt, [expiry] = @expiry, [state] = @state, [data] = @data, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using( var command = GetCommand(sql) )
			{
				command.AddParameterWithValue( "@id", DbType.Guid, row.id );
				command.AddParameterWithValue( "@clientCode", DbType.String, nullForNothing( row.clientCode ) );
				command.AddParameterWithValue( "@azureClientId", DbType.Guid, nullForNothing( row.azureClientId ) );
				command.AddParameterWithValue( "@thumbprint", DbType.String, nullForNothing( row.thumbprint ) );
				command.AddParameterWithValue( "@subject", DbType.String, nullForNothing( row.subject ) );
				command.AddParameterWithValue( "@issuedAt", DbType.DateTime, nullForNothing( row.issuedAt ) );
				command.AddParameterWithValue( "@expiry", DbType.DateTime, nullForNothing( row.expiry ) );
				command.AddParameterWithValue( "@state", DbType.Int16, nullForNothing( row.state ) );
				command.AddParameterWithValue( "@data", DbType.Binary, nullForNothing( row.data ) );
				// If row.modSyncState equals (int)ModSyncState.New, New is written. Any other
				// value, such as a row already marked Changed, is written as Changed.
				command.AddParameterWithValue( "@modSyncState", DbType.Int32, (int)(row.modSyncState == (int) ModSyncState.New ? ModSyncState.New : ModSyncState.Changed) );
				command.AddParameterWithValue( "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
				command.AddParameterWithValue( "@isDeleted", DbType.Boolean, nullForNothing( row.isDeleted ) );
				DoQuery(command);
			}
		}

        protected override List<AuthenticationCertificate_rowdata> ReadRows(IDataReader reader) {
            var ret = new List<AuthenticationCertificate_rowdata>();

            // Looked up once, before the loop. GetOrdinal throws if any of these twelve columns is
            // missing, so a query must select them all, as standardColumns does.
            int Ordinal_id = reader.GetOrdinal("id");
            int Ordinal_clientCode = reader.GetOrdinal("clientCode");
            int Ordinal_azureClientId = reader.GetOrdinal("azureClientId");
            int Ordinal_thumbprint = reader.GetOrdinal("thumbprint");
            int Ordinal_subject = reader.GetOrdinal("subject");
            int Ordinal_issuedAt = reader.GetOrdinal("issuedAt");
            int Ordinal_expiry = reader.GetOrdinal("expiry");
            int Ordinal_state = reader.GetOrdinal("state");
            int Ordinal_data = reader.GetOrdinal("data");
            int Ordinal_modSyncState = reader.GetOrdinal("modSyncState");
            int Ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int Ordinal_isDeleted = reader.GetOrdinal("isDeleted");

            var subtypeFieldNameAndOrdinal = new List<Tuple<string, int>>();

            while ( reader.Read() )
            {
                var id = reader.GetGuid(Ordinal_id);
                int modSyncState = reader.GetInt32(Ordinal_modSyncState);
                // serverChangeDate is interpreted as UTC, the inverse of the ToDateTimeUtc
                // conversion used when writing.
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(Ordinal_serverChangeDate));
                var isDeleted = reader.GetBoolean(Ordinal_isDeleted);
                var row = new AuthenticationCertificate_rowdata(id, modSyncState, serverChangeDate);
                // None of these fields is checked with IsDBNull, so every column must be non-NULL
                // for a row to be read.
                row.clientCode = reader.GetString(Ordinal_clientCode);
                row.azureClientId = reader.GetGuid(Ordinal_azureClientId);
                row.thumbprint = reader.GetString(Ordinal_thumbprint);
                row.subject = reader.GetString(Ordinal_subject);
                row.issuedAt = reader.GetDateTimeUtc(Ordinal_issuedAt);
                row.expiry = reader.GetDateTimeUtc(Ordinal_expiry);
                row.state = reader.GetInt16(Ordinal_state);
                row.data = getBytes(reader, Ordinal_data);
                row.isDeleted = reader.GetBoolean(Ordinal_isDeleted);
                
                
                ret.Add(row);
            }

            return ret;
        }

        protected override string tableName => "[AuthenticationCertificate]";

        protected override string tableNameAlias => "[ac]";
        protected override string standardColumns => @" [ac].[id], [ac].[clientCode], [ac].[azureClientId], [ac].[thumbprint], [ac].[subject], [ac].[issuedAt], [ac].[expiry], [ac].[state], [ac].[data], [ac].[modSyncState], [ac].[serverChangeDate], [ac].[isDeleted] ";
        /// <summary>
        /// Reports soft delete to the base class. This table carries the isDeleted flag that insert
        /// and update write.
        /// </summary>
        protected override bool isSoftDelete => true;
    }
}
