using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess.Measurements
{
    /// <summary>
    /// Reads the wound baseline data stored against images
    /// </summary>
    public class ImageBaselineDataAccess : IImageBaselineDataAccess
    {
        private readonly OrganisationSettings settings;

        /// <summary>Construct the service.</summary>
        /// <param name="settings">Organisation settings</param>
        public ImageBaselineDataAccess(OrganisationSettings settings)
        {
            this.settings = settings ?? throw new ArgumentNullException("settings");
        }

        /// <summary>
        /// The image meta data on the images now also stores baseline data against the images.
        /// This service supports the new logic.
        /// </summary>
        /// <param name="patientId">patient id for which the images need the wound baseline. </param>
        /// <returns>images with baseline data still if it is available.</returns>
        public ImageBaseline[] GetPatientImageBaselines(Guid patientId)
        {
            // A null wound id selects by patient only.
            return GetImageBaselines(patientId, null);
        }

        /// <summary>
        /// The image meta data on the images now also stores baseline data against the images.
        /// This service supports the new logic.
        /// </summary>
        /// <param name="woundId">wound id for which the images need the wound baseline.</param>
        /// <returns>images with baseline data still if it is available.</returns>
        public ImageBaseline[] GetWoundImageBaselines(Guid woundId)
        {
            // A null patient id selects by wound only.
            return GetImageBaselines(null, woundId);
        }

        private ImageBaseline[] GetImageBaselines(Guid? patientId, Guid? woundId)
        {
            using (SqlCommand command = new SqlCommand())
            {
                // The island setting is passed in so the baseline area follows the same island
                // rule as MeasureArea.
                command.CommandText = "SELECT * FROM [dbo].[GetBaselineInformation](@patientId, @woundId, @IgnoreIslandsInAreaCalculations)";
                command.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                command.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                command.AddParameterWithValue("@IgnoreIslandsInAreaCalculations", DbType.Boolean, settings.IgnoreIslandsInAreaCalculations);

                var patientBaselinedTable = Database.Instance.ExecuteQuery(command);

                List<ImageBaseline> patientBaselineImages = new List<ImageBaseline>();
                // One baseline per returned row; an empty result gives an empty array, not null.
                foreach (DataRow row in patientBaselinedTable.Rows)
                {
                    patientBaselineImages.Add(new ImageBaseline()
                    {
                        AttributeTypeKey = row.GetValue<Guid>("AttributeTypeKey"),
                        WoundId = row.GetValue<Guid>("WoundId"),
                        WoundBaselineDateTimeOffset = row.GetValue<DateTimeOffset>("WoundBaselineDateTimeOffset"),
                        WoundBaselineTimeZone = row.GetValue<string>("WoundBaselineTimeZone"),
                        AssessmentId = row.GetValue<Guid?>("AssessmentId"),
                        AssessmentDateTimeOffset = row.GetValue<DateTimeOffset?>("AssessmentDateTimeOffset"),
                        AssessmentTimeZone = row.GetValue<string>("AssessmentTimeZone"),
                        Area = row.GetValue<double?>("Area")
                    });
                }

                return patientBaselineImages.ToArray();
            }
        }
    }
}
