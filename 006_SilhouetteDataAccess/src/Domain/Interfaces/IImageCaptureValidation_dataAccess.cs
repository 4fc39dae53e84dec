using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for image capture validation rows. They can be selected by attribute
	/// type, attribute set or assessment type version.
	/// </summary>
	public interface IImageCaptureValidation_dataAccess : IDataAccessBase<ImageCaptureValidation_rowdata>
	{
		/// <summary>
		/// Gets by attribute type.
		/// </summary>
		/// <param name="attributeTypeId">The attribute type id.</param>
		List<ImageCaptureValidation_rowdata> GetByAttributeType(Guid attributeTypeId);

		/// <summary>
		/// Selects the image capture validations by attribute set.
		/// </summary>
		/// <param name="attributeSetId">The identifier for an <see cref="AttributeSet"/>.</param>
		/// <returns>The image capture validations.</returns>
		List<ImageCaptureValidation_rowdata> SelectByAttributeSet(Guid attributeSetId);

		/// <summary>
		/// Gets the image capture validations by assessment type version.
		/// </summary>
		/// <param name="assessmentTypeId">The assessment type id.</param>
		/// <returns>The image capture validations.</returns>
		List<ImageCaptureValidation_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeId);
	}
}
