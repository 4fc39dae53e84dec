using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for environment variable rows.
	/// </summary>
	public interface IEnvironmentVariable_dataAccess : IDataAccessBase<EnvironmentVariable_rowdata>
	{
		/// <summary>
		/// Selects the <see cref="EnvironmentVariable_rowdata.VariableValue"/> value string matching the <see cref="EnvironmentVariable_rowdata.VariableName"/>.
		/// </summary>
		/// <param name="variableName">The <see cref="EnvironmentVariable_rowdata.VariableName"/> value.</param>
		/// <returns>A <see cref="string"/> value if an environment variable exists; otherwise, <c>null</c>.</returns>
		string GetValueByName(string variableName);

		/// <summary>
		/// Returns the whole row for the named variable, where GetValueByName returns only its
		/// value.
		/// </summary>
		EnvironmentVariable_rowdata LoadByName(string variableName);
	}
}
