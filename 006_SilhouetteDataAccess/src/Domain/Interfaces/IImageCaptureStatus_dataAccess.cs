using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for image capture status rows. LoadByImageCaptureId returns
	/// ImageCaptureStatus rather than a row class.
	/// </summary>
	public interface IImageCaptureStatus_dataAccess : IDataAccessBase<ImageCaptureStatus_rowdata>
	{
		/// <summary>
		/// Loads a record by image capture ID.
		/// </summary>
		/// <param name="imageCaptureId">The image capture ID.</param>
		ImageCaptureStatus LoadByImageCaptureId(Guid imageCaptureId);

		/// <summary>
		/// Filters by ImageCaptureState.
		/// </summary>
		IReadOnlyList<ImageCaptureStatus_rowdata> GetByImageCaptureState(ImageCaptureState state);
	}
}
