/*
 * Changes server databases only, in two steps: it creates a MedicalPractice table and adds WinDip
 * options to report templates, export templates and file copy requests. Other databases are left
 * unchanged by both steps.
 */
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V163_V164_Upgrades
	{
		private readonly DatabaseUpgradeItem ctx;

		public V163_V164_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			CreateMedicalPracticeTable();
			AddWinDipTrigger();
		}

		private void AddWinDipTrigger()
		{
			if (ctx.IsServer)
			{
				// DEFAULT(0) fills the existing rows, which is what lets a NOT NULL column be
				// added to a populated table. The winDipItems and windipFile columns stay
				// nullable.
				ctx.ExecuteNonQuery("ALTER TABLE SeriesReportTemplate ADD generateWinDip BIT NOT NULL DEFAULT(0);");
				ctx.ExecuteNonQuery("ALTER TABLE SeriesReportTemplate ADD winDipItems NVARCHAR(max) NULL;");
				ctx.ExecuteNonQuery("ALTER TABLE ImageCaptureExportTemplate ADD generateWinDip BIT NOT NULL DEFAULT(0);");
				ctx.ExecuteNonQuery("ALTER TABLE ImageCaptureExportTemplate ADD winDipItems NVARCHAR(max) NULL;");

				ctx.ExecuteNonQuery("alter table ReportFileCopyRequest add windipFile nvarchar(max) null");
			}
		}

		private void CreateMedicalPracticeTable()
		{
			if (ctx.IsServer)
			{ 
				ctx.ExecuteNonQuery(@"CREATE TABLE [dbo].[MedicalPractice](
							[nationalPracticeCode][nvarchar](50) NOT NULL, 
                			[name][nvarchar](128) NOT NULL, 
							[addressLine1][nvarchar](255) NULL, 
							[addressLine2][nvarchar](255) NULL, 
							[addressLine3][nvarchar](255) NULL, 
							[addressLine4][nvarchar](255) NULL, 
							[addressLine5][nvarchar](255) NULL,
							[postCode][nvarchar](20) NULL, 
							[phoneNumber][nvarchar](20) NULL, 
							[id] [int] IDENTITY(1, 1) NOT NULL,
                            CONSTRAINT[PK_MedicalPractice] PRIMARY KEY CLUSTERED([id] ASC))");
				// This index keeps nationalPracticeCode unique, while rows are keyed by the
				// identity id, which starts at 1.
				ctx.ExecuteNonQuery("create unique NONCLUSTERED INDEX IX_MedicalPractice_nationalPracticeCode on MedicalPractice([nationalPracticeCode]);");
			}
		}
	}
}
