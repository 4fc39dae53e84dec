/*
 * Moves a local database from schema 0.1 to 1.0. OnUpgrade adds single-column indexes to the
 * Patient, StaffUser, ImageCapture, DepthImage, Series, SurfaceImage and Study tables, then runs
 * the embedded V0_to_V1.sql script, and returns the result of GetUpgradedSchemaVersion.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "0.1", UpgradedSchemaVersion = "1.0", IsConnect = true)]
	internal class V0_to_V1 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.CreateIndex("Patient", "IDX_FirstName", new[] { "FirstName" });
			this.CreateIndex("Patient", "IDX_LastName", new[] { "LastName" });
			this.CreateIndex("Patient", "IDX_DomainId", new[] { "DomainId" });

			this.CreateIndex("StaffUser", "IDX_STAFF_USER_LOGIN", new[] { "login" });

			this.CreateIndex("ImageCapture", "IDX_IC_SERIES_FK", new[] { "seriesFK" });
			this.CreateIndex("DepthImage", "IDX_DI_IC_FK", new[] { "imageCaptureFK" });
			this.CreateIndex("Series", "IDX_S_StudyFK", new[] { "studyFK" });
			this.CreateIndex("SurfaceImage", "IDX_SI_ImageCaptureFK", new[] { "ImageCaptureFK" });
			this.CreateIndex("Series", "IDX_S_BodyPartFK", new[] { "BodyPartFK" });

			this.CreateIndex("Study", "IDX_ST_PatientFK", new[] { "PatientFK" });

			// The script runs only after every CreateIndex call above has finished, so any
			// statement in it that relies on these indexes finds them already created.
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V0_to_V1.sql");

			return this.GetUpgradedSchemaVersion();
		}
	}
}
