/*
 * Keeps default unit filters per staff user. SaveDefaultUnitFilter updates the user's existing
 * filter or creates one, and RemoveDuplicates soft-deletes surplus active filters left for any
 * user.
 */
using System;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
	public class DefaultUnitFilterRepository : IDefaultUnitFilterRepository
	{
		/// <summary>
		/// Throws ArgumentException for an unknown user before touching filters. An update
		/// overwrites every field, so a null dob clears the stored date of birth.
		/// </summary>
		public void SaveDefaultUnitFilter(Guid userId, Guid[] unitIds, bool applyShortlistFilter, NodaTime.LocalDate? dob = null)
		{
			var staffUser = StaffUser.Load(userId);

			if (staffUser == null)
			{
				throw new ArgumentException(string.Format("Could not find user with id {0}.", userId), nameof(userId));
			}

			var defaultUnitFilter = GetByUserId(userId);

			if (defaultUnitFilter == null)
			{
				defaultUnitFilter = DefaultUnitFilter.CreateNew(userId, unitIds, applyShortlistFilter, dob);
			}
			else
			{
				defaultUnitFilter.Units = unitIds;
				defaultUnitFilter.ApplyShortlistFilter = applyShortlistFilter;
				defaultUnitFilter.DateOfBirth = dob;
			}

			defaultUnitFilter.Save();
		}

		public DefaultUnitFilter GetByUserId(Guid userId)
		{
			return DefaultUnitFilter.GetByUserId(userId);
		}

		public void RemoveDuplicates()
		{
			using (var connWrapper = Database.Instance.GetConnection())
			using (var cmd = connWrapper.Connection.CreateCommand())
			{
				// this removes all but the most recent duplicate (for the same user)
				cmd.Transaction = connWrapper.Transaction;
				// Rows are numbered per user from the newest serverChangeDate. With three active
				// filters, the newest gets 1 and stays, while the other two get 2 and 3 and are
				// marked isDeleted = 1. Already-deleted rows are ignored, and no row is physically
				// removed.
				cmd.CommandText = @"
          WITH indexedFilters AS (
            SELECT  duf.id
                  , ROW_NUMBER() OVER ( PARTITION BY userFk ORDER BY serverChangeDate DESC ) AS ix
            FROM    dbo.DefaultUnitFilter duf
            WHERE   duf.isDeleted = 0
          )
          UPDATE	duf
          SET     isDeleted = 1
          FROM	  dbo.DefaultUnitFilter duf
          INNER JOIN indexedFilters inf ON duf.id = inf.id
          WHERE   inf.ix > 1";
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.ExecuteNonQuery();
			}
		}
	}
}
