/*
 * Replaces the worklist-based DICOM tables with DICOM columns on existing tables. Units get a
 * station AE title, series orders get study and procedure identifiers, and identifier types get an
 * assigning authority. Storage requests now point at series orders instead of worklists. Run keeps
 * UpdateDicomStorageRequest before RemoveOldDicomTables, because the worklist foreign key must be
 * gone before WorkList can be dropped.
 */
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V162_V163_Upgrades
	{
		private readonly DatabaseUpgradeItem ctx;

		public V162_V163_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			UpdateUnits();
			AddDicomToSeriesOrder();
			AddDicomToPatientIdentifier();
			UpdateDicomStorageRequest();
			RemoveOldDicomTables();
		}


		private void AddDicomToPatientIdentifier()
		{
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifierType ADD dicomAssigningAuthority nvarchar(64) NULL");
		}

		private void UpdateUnits()
		{
			ctx.ExecuteNonQuery("ALTER TABLE Unit ADD stationAETitle nvarchar(16) NULL");
		}

		private void AddDicomToSeriesOrder()
		{
			ctx.ExecuteNonQuery("ALTER TABLE SeriesOrder ADD studyInstanceUId nvarchar(64) NULL");
			ctx.ExecuteNonQuery("ALTER TABLE SeriesOrder ADD requestedProcedureId nvarchar(64) NULL");
			ctx.ExecuteNonQuery("ALTER TABLE SeriesOrder ADD procedureStepId nvarchar(64) NULL");
			ctx.ExecuteNonQuery("ALTER TABLE SeriesOrder ADD accessionNumber nvarchar(64) NULL");
		}

		private void UpdateDicomStorageRequest()
		{
			ctx.ExecuteNonQuery("ALTER TABLE [DicomStorageRequest] DROP CONSTRAINT [FK_DicomStorageRequest_WorkList]");
			// Every existing storage request is deleted, so the new seriesOrderFk column starts on
			// an empty table and no row is left without a series order.
			ctx.ExecuteNonQuery("delete from DicomStorageRequest");
			ctx.DropColumn("DicomStorageRequest", "worklistFk","dbo");
			ctx.ExecuteNonQuery("ALTER TABLE DicomStorageRequest ADD seriesOrderFk uniqueIdentifier");
			ctx.ExecuteNonQuery(@"ALTER TABLE [DicomStorageRequest] ADD  CONSTRAINT [FK_DicomStorageRequest_SeriesOrder] FOREIGN KEY([seriesOrderFk])
REFERENCES [SeriesOrder] ([id])
ON DELETE NO ACTION
ON UPDATE NO ACTION;");
		}

		private void RemoveOldDicomTables()
		{
			ctx.ExecuteNonQuery("drop table WorkListProcedureStepSeries");
			ctx.ExecuteNonQuery("drop table WorkListAttribute");
			ctx.ExecuteNonQuery("drop table DicomStorageTransaction");
			ctx.ExecuteNonQuery("drop table WorkList");
		}
	}
}
