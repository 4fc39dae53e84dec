using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for outline rows, selected by image capture.
	/// </summary>
	public interface IOutline_dataAccess : IDataAccessBase<Outline_rowdata>
	{
		/// <summary>
		/// Selects outlines by image capture id.
		/// </summary>
		List<Outline_rowdata> SelectByImageCaptureId(Guid imageCaptureId);
	}
}
