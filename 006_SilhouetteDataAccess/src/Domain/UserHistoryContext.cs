using System;
using System.Threading;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Marks the changes made to one staff user's account, and by whom, for as long as the scope is
	/// open. Like <see cref="Audit.AuditContext"/> it is kept in AsyncLocal, so it flows across
	/// awaits of one request and stays apart between requests; disposing restores the scope that was
	/// open before.
	/// </summary>
	public sealed class UserHistoryContext : IDisposable
	{
		private static readonly AsyncLocal<UserHistoryContext> CurrentData = new AsyncLocal<UserHistoryContext>();

		private readonly UserHistoryContext previous;

		public UserHistoryContext(Guid staffUserId, Guid changedByStaffUserId)
		{
			StaffUserId = staffUserId;
			ChangedByStaffUserId = changedByStaffUserId;
			previous = CurrentData.Value;
			CurrentData.Value = this;
		}

		public static UserHistoryContext Current => CurrentData.Value;

		/// <summary>The staff user whose account is changed.</summary>
		public Guid StaffUserId { get; }

		/// <summary>The staff user making the change.</summary>
		public Guid ChangedByStaffUserId { get; }

		public void Dispose()
		{
			CurrentData.Value = previous;
		}
	}
}
