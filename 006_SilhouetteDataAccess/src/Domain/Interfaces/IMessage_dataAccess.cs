using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for message rows.
	/// </summary>
	public interface IMessage_dataAccess : IDataAccessBase<Message_rowdata>
	{
		/// <summary>
		/// Selects messages for a patient.
		/// </summary>
		/// <param name="patientId">The patient identifier.</param>
		/// <param name="status">The status value. If <c>null</c>, there is no filter by message status.</param>
		/// <param name="sortField">The sort field.</param>
		/// <param name="sortDirection">The sort direction.</param>
		/// <param name="offset">The record offset.</param>
		/// <param name="fetch">The limit on the number of records returned.</param>
		IReadOnlyList<Message_rowdata> SelectByPatient(Guid patientId, MessageStatus status, 
			MessageSortField sortField, SortDirection sortDirection, int offset, int fetch);

		/// <summary>
		/// Counts the results for the <see cref="SelectByPatient"/> query.
		/// </summary>
		/// <param name="patientId">The patient identifier.</param>
		/// <param name="status">The status value. If <c>null</c>, there is no filter by message status.</param>
		int CountForPatient(Guid patientId, MessageStatus status);

		/// <summary>
		/// Determines whether the <see cref="Message_rowdata.MessageId"/> value is present in any <see cref="Message_rowdata"/> instances.
		/// </summary>
		/// <param name="messageId">The message identifier [not to be confused with <see cref="Message_rowdata.PrimaryKeyId"/>].</param>
		/// <returns><c>true</c> if the specified message identifier is in use; otherwise, <c>false</c>.</returns>
		bool IsMessageIdPresent(string messageId);
	}
}
