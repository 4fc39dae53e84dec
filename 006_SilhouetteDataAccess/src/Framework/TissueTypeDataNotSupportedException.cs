/*
 * Schema exception whose fixed message reports that tissue type data was found in a database being
 * upgraded.
 */
namespace Silhouette.DataAccess.Framework
{
    public class TissueTypeDataNotSupportedException : DatabaseSchemaException
    {
        public TissueTypeDataNotSupportedException()
            : base("Tissue type data has been detected in the database you are trying to upgrade. This data is not supported in this version of SilhouetteConnect or SilhouetteCentral, so the upgrade has not been performed.") { }
    }
}
