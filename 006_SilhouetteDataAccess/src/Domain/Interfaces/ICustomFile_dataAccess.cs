using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for custom file rows, looked up by string key.
	/// </summary>
	public interface ICustomFile_dataAccess : IDataAccessBase<CustomFile_rowdata>
	{

		/// <summary>
		/// Gets a custom file by key.
		/// </summary>
		/// <param name="key">The key.</param>
		CustomFile_rowdata GetByKey(string key);
	}
}
