 
/*
 * Schema exception whose fixed message reports that mobile data was detected in a database being
 * upgraded.
 */
namespace Silhouette.DataAccess.Framework
{
	public class MobileDataNotSupportedException : DatabaseSchemaException
	{
		public MobileDataNotSupportedException() : base("SilhouetteMobile data has been detected in the database you are trying to upgrade. This data is not supported in this version of SilhouetteConnect or SilhouetteCentral, so the upgrade has not been performed.")
		{
		}
	}
}
