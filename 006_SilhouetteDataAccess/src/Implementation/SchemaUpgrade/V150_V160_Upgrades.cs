/*
 * Makes dateOfBirth and female on Patient nullable on every database, so a patient row may leave
 * its birth date and sex unset.
 */
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V150_V160_Upgrades
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(V150_V160_Upgrades));
		private readonly DatabaseUpgradeItem ctx;

		public V150_V160_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			ctx.ExecuteNonQuery("Alter table Patient ALTER COLUMN dateOfBirth DateTime null");
			ctx.ExecuteNonQuery("Alter table Patient ALTER COLUMN female bit null");
		}
	}
}
