/*
 * Keeps one status row per image capture and reads and writes its ImageCaptureState. Setting a
 * state updates the row if it exists and creates it otherwise. Queries by state return only the
 * image capture ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class ImageCaptureStatusRepository : IImageCaptureStatusRepository
    {
        /// <inheritdoc/>
        public void SetImageCaptureState(Guid imageCaptureId, ImageCaptureState state)
        {
            // Enum.IsDefined rejects values cast from integers that match no named state, before
            // any database work.
            if (!Enum.IsDefined(typeof(ImageCaptureState), state))
            {
                throw new InvalidEnumArgumentException(nameof(state), (int)state, typeof(ImageCaptureState));
            }

            // This is an upsert: the first call for an image creates the status row, and later
            // calls overwrite State on that row.
            var row = Database.Instance.ImageCaptureStatus.LoadByImageCaptureId(imageCaptureId);
            if (row == null)
            {
                row = ImageCaptureStatus.Create(imageCaptureId, state);
            }
            else
            {
                row.State = state;
            }

            row.Save(false);
        }

        /// <inheritdoc/>
        public ImageCaptureState? GetImageCaptureState(Guid imageCaptureId)
        {
            var row = Database.Instance.ImageCaptureStatus.LoadByImageCaptureId(imageCaptureId);
            // Returns null when the image has no status row yet.
            return row?.State;
        }

        /// <inheritdoc/>
        public IReadOnlyList<Guid> GetImageCaptureIdsInState(ImageCaptureState state)
        {
            if (!Enum.IsDefined(typeof(ImageCaptureState), state))
            {
                throw new InvalidEnumArgumentException(nameof(state), (int)state, typeof(ImageCaptureState));
            }

            var rows = Database.Instance.ImageCaptureStatus.GetByImageCaptureState(state);
            // Only the imageCaptureFk of each matching row is kept.
            return rows.Select(row => row.imageCaptureFk).ToList();
        }
    }
}
