/*
 * Computes an assessment's image-note area for one attribute type by calling a database scalar
 * function, passing the organisation's island setting so the database decides how islands affect
 * the area.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess.Measurements
{
    public class AssessmentMeasurementService
    {
        private readonly OrganisationSettings settings;

        public AssessmentMeasurementService(OrganisationSettings settings)
        {
            // A null settings object is rejected here, so MeasureArea can read the setting without
            // a check.
            this.settings = settings ?? throw new ArgumentNullException("settings");
        }

        public double MeasureArea(Guid assessmentId, Guid imageCaptureAttributeTypeId)
        {
            using (SqlCommand command = new SqlCommand())
            {
                command.CommandText = "SELECT [dbo].[CalculateImageNoteArea](@assessmentId, @attributeTypeId, @IgnoreIslandsInAreaCalculations)";
                command.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                command.AddParameterWithValue("@attributeTypeId", DbType.Guid, imageCaptureAttributeTypeId);
                command.AddParameterWithValue("@IgnoreIslandsInAreaCalculations", DbType.Boolean, settings.IgnoreIslandsInAreaCalculations);

                // The scalar result is unboxed straight to double, so a null or DBNull result
                // throws instead of returning a value.
                return (double)Database.Instance.ExecuteScalar(command);
            }
        }
    }
}
