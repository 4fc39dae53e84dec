namespace Silhouette.DataAccess.AttributeData
{
}
