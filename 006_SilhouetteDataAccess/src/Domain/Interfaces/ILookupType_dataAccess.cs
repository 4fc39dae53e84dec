using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for lookup type rows. When several share a name, the first match is
	/// returned.
	/// </summary>
	public interface ILookupType_dataAccess : IDataAccessBase<LookupType_rowdata>
	{

        /// <summary>
        /// Selects the Lkp by name, it will return first match the name
        /// </summary>
        /// <returns>The lokup type</returns>
        LookupType_rowdata GetByName(string lookupTypeName);
	}
}
