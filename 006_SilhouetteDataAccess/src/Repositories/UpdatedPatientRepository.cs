/*
 * Reports a batch of patient ids to the database stored procedure dbo.sp_reportUpdatedPatients in
 * a single call through the shared Database instance, skipping the database entirely when the list
 * is empty.
 */
namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Framework;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Extensions;

    /// <summary>
    /// The updated patient repository.
    /// </summary>
    public class UpdatedPatientRepository : IUpdatedPatientRepository
    {
        /// <summary>
        /// The report updated patients.
        /// </summary>
        /// <param name="affectedPatients">
        /// The affected patients.
        /// </param>
        public void ReportUpdatedPatients(IReadOnlyList<Guid> affectedPatients)
        {            
            // A null list throws ArgumentNullException from Any rather than returning.
            if (!affectedPatients.Any())
            {
                return;
            }

            using (var command = new System.Data.SqlClient.SqlCommand("dbo.sp_reportUpdatedPatients"))
            {
                command.CommandType = CommandType.StoredProcedure;
                // The whole list goes into the one @patientIds parameter, so any number of ids
                // costs a single round trip.
                command.Parameters.Add(affectedPatients.ToIdTableParameter("@patientIds"));
                Database.Instance.ExecuteNonQuery(command);
            }
        }
    }
}
