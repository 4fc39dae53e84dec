namespace Silhouette.DataAccess.Audit
{
}
