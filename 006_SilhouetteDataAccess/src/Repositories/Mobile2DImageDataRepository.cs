/*
 * Creates, loads and locks Mobile2DImageData records through the domain type's static methods.
 * Both create overloads save the new object and return it without a reload. Lookup by image
 * capture first resolves the record id and then loads it.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc />
    public class Mobile2DImageDataRepository : IMobile2DImageDataRepository
    {
        /// <inheritdoc />
        public Mobile2DImageData Create(Guid fiducialTypeId)
        {
            // This overload takes only the fiducial type; the fuller overload also sets the id,
            // image capture, acceptance, state and an optional scale.
            var newMobile2dImageData = Mobile2DImageData.CreateNew(fiducialTypeId);
            newMobile2dImageData.Save();
            return newMobile2dImageData;
        }

        /// <inheritdoc />
        public Mobile2DImageData Create(Guid id, Guid fiducialTypeId, Guid imageCaptureId, bool acceptedByUser, Mobile2DImageStatus state, double? imageScale = null)
        {
            var newMobile2dImageData = Mobile2DImageData.CreateNew(id, fiducialTypeId, imageCaptureId, acceptedByUser, state, imageScale);
            newMobile2dImageData.Save();
            return newMobile2dImageData;
        }

        /// <inheritdoc />
        public Mobile2DImageData Get(Guid id)
        {
            return Mobile2DImageData.Load(id);
        }

        /// <inheritdoc />
        public Mobile2DImageData GetWithExclusiveLock(Guid id)
        {
            // Loads through LoadWithExclusiveLock rather than Load; it is the only read in this
            // repository that asks for a lock.
            return Mobile2DImageData.LoadWithExclusiveLock(id);
        }

        /// <inheritdoc />
        public Mobile2DImageData GetByImageCaptureId(Guid imageCaptureId)
        {
            // The image capture id is first resolved to a record id, which is then loaded.
            var id = Database.Instance.Mobile2DImageData.SelectByImageCaptureId(imageCaptureId);
            return Mobile2DImageData.Load(id);
        }

        /// <inheritdoc />
        public IReadOnlyList<Mobile2DImageData> SelectNotAcceptedData(DateTime olderThanDateTimeUtc)
        {
            // olderThanDateTimeUtc is passed through unchanged.
            return Mobile2DImageData.SelectNotAcceptedData(olderThanDateTimeUtc);
        }
    }
}
