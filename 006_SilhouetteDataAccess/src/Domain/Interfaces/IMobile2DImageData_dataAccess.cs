using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for mobile 2D image data rows.
	/// </summary>
	public interface IMobile2DImageData_dataAccess : IDataAccessBase<Mobile2DImageData_rowdata>
	{
        /// <summary>
        /// Selects by the identifier for a <see cref="ImageCapture_rowdata"/>.
        /// </summary>
        /// <param name="imageCaptureId">The identifier for a <see cref="ImageCapture_rowdata"/>.</param>
        /// <returns>An <see cref="Mobile2DImageData_rowdata"/> when an optional <see cref="Mobile2DImageData_rowdata"/> is found with the
        /// matching identifier; otherwise, <c>null</c>.</returns>
		Mobile2DImageData_rowdata SelectByImageCaptureId(Guid imageCaptureId);
		/// <summary>
		/// Uses a strict cutoff, so only rows older than olderThanDateTimeUtc are returned.
		/// </summary>
		List<Mobile2DImageData_rowdata> SelectNotAcceptedData(DateTime olderThanDateTimeUtc);
		/// <summary>
		/// Takes an exclusive lock on the row. Call it inside a transaction so the lock holds until
		/// commit.
		/// </summary>
		Mobile2DImageData_rowdata SelectWithExclusiveLock(Guid id);
	}
}
