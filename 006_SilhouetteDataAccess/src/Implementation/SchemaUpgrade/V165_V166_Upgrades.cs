/*
 * Removes Unit.powerFrequency from every database, dropping its constraint first. It then drops
 * ReportFilter and ReportTemplate on non-server databases only, because servers return early.
 */
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V165_V166_Upgrades
	{
		private readonly DatabaseUpgradeItem ctx;

		public V165_V166_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			ctx.FindAndDropConstraint("Unit", "powerFrequency");
			ctx.DropColumn("Unit", "powerFrequency", "dbo");

			if (ctx.IsServer)
				return;

			ctx.DropTable("ReportFilter", "dbo");
			ctx.DropTable("ReportTemplate", "dbo");
		}
	}
}
