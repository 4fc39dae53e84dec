using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the ClinicalExportUnit table.
    /// </summary>
    class ClinicalExportUnitServerDataAccess : ClinicalExportUnit_dataAccess, IClinicalExportUnit_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ClinicalExportUnitServerDataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public ClinicalExportUnitServerDataAccess( IDataAccess connection )
            : base( connection )
        {
            // NOP
        }

        /// <summary>
        ///     Selects the ClinicalExportUnit(s) associated with the specified clinical export.
        /// </summary>
        /// <param name="clinicalExportId">The id of the parent ClinicalExport.</param>
        /// <param name="includeDeleted">Further filters the results to include records flagged as deleted when <c>true</c>; otherwise excludes deleted records.</param>
        /// <returns>An collection of ClinicalExportUnit objects.</returns>
        public IList<ClinicalExportUnit_rowdata> SelectByClinicalExport( Guid clinicalExportId, bool includeDeleted = false )
        {
            // The column is unqualified, so it relies on being unambiguous in the standard select.
            // Deleted rows are filtered according to includeDeleted.
            string sql = this.GetStandardSelect( includeDeleted, $"clinicalExportFk = @clinicalExportId" );

            using ( IDbCommand command = this.GetCommand( sql ) )
            {
                // Bound as a Guid, so no string conversion happens. A Guid.Empty value simply
                // matches nothing unless such rows exist.
                command.AddParameterWithValue( "@clinicalExportId", DbType.Guid, clinicalExportId );

                return this.doSelectQuery( command );
            }
        }
    }
}
