/*
 * Reports a version type as a draft only when it is DraftModified or DraftNotModified; every other
 * value returns false.
 */
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain
{
	public static class AttributeSetVersionTypeExtensions
	{
		public static bool IsDraft(this AttributeSetVersionType versionType)
		{
			return versionType == AttributeSetVersionType.DraftModified || versionType == AttributeSetVersionType.DraftNotModified;

		}
	}
}
