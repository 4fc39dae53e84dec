/*
 * Declares setting and reading an image capture's state, and listing capture ids by state.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IImageCaptureStatusRepository
    {
        void SetImageCaptureState(Guid imageCaptureId, ImageCaptureState state);
        /// <summary>
        /// The nullable return allows for a capture that has no state.
        /// </summary>
        ImageCaptureState? GetImageCaptureState(Guid imageCaptureId);
        IReadOnlyList<Guid> GetImageCaptureIdsInState(ImageCaptureState state);
    }
}
