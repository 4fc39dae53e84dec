using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for audit log action rows. Date ranges in this contract use NodaTime
	/// Instant values.
	/// </summary>
	public interface IAuditLogAction_dataAccess : IDataAccessBase<AuditLogAction_rowdata>
	{
		/// <summary>
		/// Count the number of records for an action time period.
		/// </summary>
		/// <param name="action">The audit log action.</param>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <param name="type">The <see cref="MetricImageType"/> value to identify the type of image. Can be <see cref="MetricImageType.Gross"/>
		/// for a standard 2D image, <see cref="MetricImageType.R3DGross"/> or <see cref="MetricImageType.R3DMacro"/> for a 3D image.</param>
		int CountForAction(AuditAction action, Instant startDate, Instant endDate, MetricImageType type, MetricKind metricKind);

		/// <summary>
		/// Gets the assessments created with at least one image of a specific type.
		/// </summary>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <param name="action">The audit action.</param>
		/// <param name="imageType">The type of image to search the assessments.</param>
		/// <returns>
		/// A collection of identifiers for assessment that have at least one image with given <paramref name="imageType" />.
		/// </returns>
		/// <exception cref="System.ArgumentOutOfRangeException">imageType - null</exception>
		IReadOnlyCollection<Guid> AssessmentsCreatedWithImages(Instant startDate, Instant endDate, AuditAction action, MetricImageType imageType);

		/// <summary>
		/// Counts the assessments created with no images between specific date range.
		/// </summary>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <returns>The number of assessments created with no images.</returns>
		int CountAssessmentsCreatedWithNoImages(Instant startDate, Instant endDate);

		/// <summary>
		/// Counts the assessments created with files between specific date range.
		/// </summary>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <returns>The number of assessments created with files.</returns>
		int CountAssessmentsCreatedWithFiles(Instant startDate, Instant endDate);

		/// <summary>
		/// As auditing can create records for different actions, this method will get the latest creation date for an action for a specific
		/// object.
		/// </summary>
		/// <param name="objectId">The object identifier.</param>
		/// <param name="action">The audit action.</param>
		/// <returns>
		/// The action audit record, <c>null</c> if no matching records are found.
		/// </returns>
		AuditLogAction_rowdata GetLatestActionForEntity(Guid objectId, AuditAction action);
	}
}
