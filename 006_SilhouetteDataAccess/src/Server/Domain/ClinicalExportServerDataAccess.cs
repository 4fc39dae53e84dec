using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the clinicalExport table.
    /// </summary>
    class ClinicalExportServerDataAccess : ClinicalExport_dataAccess, IClinicalExport_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ClinicalExportServerDataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public ClinicalExportServerDataAccess( IDataAccess connection )
            : base( connection )
        {
        }

        /// <summary>
        ///     Selects the clinicalExport(s) associated with the specified StaffUser.
        /// </summary>
        /// <param name="staffUserId">The id for the StaffUser.</param>
        /// <param name="includeDeleted">Further filters the results to include records flagged as deleted when <c>true</c>; otherwise excludes deleted records.</param>
        /// <param name="maximumAgeOfClinicalExportUtc">The maximum age of a client export, from this datetime going backwards.</param>
        /// <returns>An IList of ClinicalExport_rowdata objects.</returns>
        public IList<ClinicalExport_rowdata> SelectByStaffUser(Guid staffUserId, DateTime maximumAgeOfClinicalExportUtc, bool includeDeleted = false)
        {
            // The lower bound is inclusive. Rows flagged as data archives are always excluded, so
            // this lists clinical exports only.
            var sql = this.GetStandardSelect(includeDeleted, "staffUserFk = @staffUserId AND createdDateTime >= @maximumAgeOfClinicalExportUtc AND isDataArchive = 0");

            using ( IDbCommand command = GetCommand( sql ) )
            {
                command.AddParameterWithValue( "@staffUserId", DbType.Guid, staffUserId );
                // The value is passed as given, so callers must supply UTC to match
                // createdDateTime.
                command.AddParameterWithValue( "@maximumAgeOfClinicalExportUtc", DbType.DateTime, maximumAgeOfClinicalExportUtc);

                return this.doSelectQuery( command );
            }
        }

        /// <summary>
        /// Returns non-archive exports created strictly before the given UTC time, oldest first.
        /// This suits processing in age order.
        /// </summary>
        public IList<ClinicalExport_rowdata> SelectRecordsCreatedBefore( DateTime createdDateTimeUtc, bool includeDeleted)
        {
            var sql = this.GetStandardSelect(includeDeleted, "createdDateTime < @createdDateTimeUtc AND isDataArchive = 0");
            sql += " ORDER BY createdDateTime";

            using (IDbCommand command = GetCommand(sql))
            {
                // The time is bound as DbType.DateTime. Callers should pass UTC.
                command.AddParameterWithValue("@createdDateTimeUtc", DbType.DateTime, createdDateTimeUtc);

                return this.doSelectQuery(command);
            }
        }
    }
}
