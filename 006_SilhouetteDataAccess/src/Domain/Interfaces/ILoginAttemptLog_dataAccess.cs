/*
 * Adds a count of distinct user logins for one client between two NodaTime instants to the row
 * base.
 */
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface ILoginAttemptLog_dataAccess : IDataAccessBase<LoginAttemptLog_rowdata>
	{
		int CountDistinctUserLoginsByClient(string client, Instant from, Instant to);
	}
}
