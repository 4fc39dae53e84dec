using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for configuration rows, looked up by name.
	/// </summary>
	public interface IConfiguration_dataAccess : IDataAccessBase<Configuration_rowdata>
	{
		/// <summary>
		/// Selects a configuration by its name.
		/// </summary>
		Configuration_rowdata GetByName(string name);
    }
}
