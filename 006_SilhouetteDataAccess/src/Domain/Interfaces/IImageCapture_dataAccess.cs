using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for image capture rows.
	/// </summary>
	public interface IImageCapture_dataAccess : IDataAccessBase<ImageCapture_rowdata>
	{
		/// <summary>
		/// Gets the image capture rows by series.
		/// </summary>
		/// <param name="seriesFk">The series Unique Key.</param>
		/// <returns>The rows found by series.</returns>
		List<ImageCapture_rowdata> SelectBySeries(Guid seriesFk);

		/// <summary>
		/// Selects all the image captures for the specified unique identifiers (eg., collection identifiers).
		/// </summary>
		/// <param name="idList">The collection of image capture identifiers.</param>
		/// <returns>A collection of <see cref="ImageCapture_rowdata"/> instances whose identifier values are contained in the <paramref name="idList"/> collection.</returns>
		List<ImageCapture_rowdata> SelectByIdList(IReadOnlyCollection<Guid> idList);

		/// <summary>
		/// Selects image captures for the specified patient identifier and optional connected state value.
		/// </summary>
		/// <param name="patientId">The patient Unique Key.</param>
		/// <param name="isConnect"><c>true</c> to include previously connected <see cref="ImageCapture_rowdata"/> instances; <c>false</c> otherwise.</param>
		/// <returns>A collection of images matching the specified criteria.</returns>
		List<ImageCapture_rowdata> SelectUnassignedImagesByPatientId(Guid patientId, bool isConnect);

		/// <summary>
		/// Returns the images linked to a wound attribute.
		/// </summary>
		List<ImageCapture_rowdata> SelectByWoundAttribute(Guid woundAttributeId);

		/// <summary>
		/// Locks all the specified image capture rows.
		/// </summary>
		/// <param name="imageCaptureIds">The QueueProcessingMonitor image capture ids.</param>
		void LockImageCaptureRows(IEnumerable<Guid> imageCaptureIds);

		/// <summary>
		/// The first parameter is named seriesId although the method name says assessment.
		/// </summary>
		List<ImageCapture_rowdata> SelectByAssessmentAndAttributeType(Guid seriesId, Guid attributeTypeFk);

		/// <summary>
		/// Selects all image capture instances that are not linked to an existing assessment (via <see cref="Silhouette.DataAccess.Domain.RowClasses.AttributeFile_rowdata.AssessmentFk"/>).
		/// </summary>
		/// <param name="olderThanOrEqualToDateTimeUtc">The UTC date/time cutoff value.</param>
		/// <returns>A collection of orphaned image capture records.</returns>
		List<ImageCapture_rowdata> SelectOrphanedImages(DateTime olderThanOrEqualToDateTimeUtc);

		/// <summary>
		/// batchSize caps how many rows come back, so callers repeat the call until a batch comes
		/// back short.
		/// </summary>
		List<ImageCapture_rowdata> SelectMissingWidthOrHeight(int batchSize);

		/// <summary>
		/// Get assessment id for the provided image id
		/// </summary>
		Guid? GetAssessmentImageBelongsTo(Guid imageCaptureId);
	}
}
