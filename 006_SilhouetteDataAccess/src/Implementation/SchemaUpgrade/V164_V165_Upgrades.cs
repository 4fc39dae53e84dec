/*
 * Widens the email subject column to nvarchar(max) on server databases; other databases skip the
 * change.
 */
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V164_V165_Upgrades
	{
		private readonly DatabaseUpgradeItem ctx;

		public V164_V165_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			UpdateEmailSubjectLength();
		}

		private void UpdateEmailSubjectLength()
		{
			if (ctx.IsServer)
			{
				ctx.ExecuteNonQuery("alter table email alter column subject nvarchar(max)");
			}
		}
	}
}
