using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// The repository methods for working with <see cref="SurfaceModelImage"/> domain instance.
    /// </summary>
    public interface ISurfaceModelImageRepository
    {
        /// <summary>
        /// Gets a single <see cref="SurfaceModelImage"/> instance by its identifier.
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> identifier.</param>
        /// <returns>A <see cref="SurfaceModelImage"/> instance.</returns>
        SurfaceModelImage Get(Guid id);

        /// <summary>
        /// Gets a single <see cref="SurfaceModelImage"/> instance given the set identifier and image index number.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <param name="imageIndex">The image index number.</param>
        /// <returns>A <see cref="SurfaceModelImage"/> instance.</returns>
        SurfaceModelImage GetBySetAndIndex(Guid surfaceModelImageSetId, int imageIndex);

        /// <summary>
        /// Gets a collection of <see cref="SurfaceModelImage"/> instances from the specified set identifier.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <returns>A <see cref="List{T}"/> of <see cref="SurfaceModelImage"/> instances.</returns>
        IList<SurfaceModelImage> GetBySet(Guid surfaceModelImageSetId);

        /// <summary>
        /// Creates a new surface model image.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <param name="imageIndex">The surface image index.</param>
        /// <param name="status">The image status</param>
        /// <returns>A <see cref="SurfaceModelImage"/> instance.</returns>
        SurfaceModelImage Create(Guid surfaceModelImageSetId, int imageIndex, SurfaceModelImageStatus status = SurfaceModelImageStatus.Captured);

        /// <summary>
        /// Counts the number of surface images in a given set.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <param name="state">The state of images to count.</param>
        /// <returns>An <see cref="Int32"/> instance.</returns>
        int CountBySet(Guid surfaceModelImageSetId, SurfaceModelImageStatus? state);
    }

    /// <summary>
    /// Every method rejects an empty Guid before reaching the database, throwing
    /// ArgumentNullException even though a Guid is never null.
    /// </summary>
    public class SurfaceModelImageRepository: ISurfaceModelImageRepository
    {
        /// <summary>
        /// Gets a single <see cref="SurfaceModelImage"/> instance by its identifier.
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> identifier.</param>
        /// <returns>A <see cref="SurfaceModelImage"/> instance.</returns>
        public SurfaceModelImage Get(Guid id)
        {
            if (id == default(Guid))
            {
                throw new ArgumentNullException(nameof(id), "A surface model image ID is required.");
            }

            return SurfaceModelImage.Load(id);
        }

        /// <summary>
        /// Gets a single <see cref="SurfaceModelImage"/> instance given the set identifier and image index number.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <param name="imageIndex">The image index number.</param>
        /// <returns>A <see cref="SurfaceModelImage"/> instance.</returns>
        public SurfaceModelImage GetBySetAndIndex(Guid surfaceModelImageSetId, int imageIndex)
        {
            if (surfaceModelImageSetId == default(Guid))
            {
                throw new ArgumentNullException(nameof(surfaceModelImageSetId), "A surface model image set ID is required.");
            }

            // imageIndex is passed through without a range check, so a negative or unknown index
            // is resolved by the query alone.
            return SurfaceModelImage.SelectByImageSetAndIndex(surfaceModelImageSetId, imageIndex);
        }

        /// <summary>
        /// Gets a collection of <see cref="SurfaceModelImage"/> instances from the specified set identifier.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <returns>A <see cref="List{T}"/> of <see cref="SurfaceModelImage"/> instances.</returns>
        public IList<SurfaceModelImage> GetBySet(Guid surfaceModelImageSetId)
        {
            if (surfaceModelImageSetId == default(Guid))
            {
                throw new ArgumentNullException(nameof(surfaceModelImageSetId), "A surface model image set ID is required.");
            }

            return SurfaceModelImage.SelectByImageSet(surfaceModelImageSetId);
        }

        /// <summary>
        /// Creates a new surface model image.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <param name="imageIndex">The surface image index.</param>
        /// <param name="status">The image status</param>
        /// <returns>A <see cref="SurfaceModelImage"/> instance.</returns>
        public SurfaceModelImage Create(Guid surfaceModelImageSetId, int imageIndex, SurfaceModelImageStatus status = SurfaceModelImageStatus.Captured)
        {
            // imageIndex is not checked for range or for duplicates within the set, so two images
            // with the same index can be created.
            if (surfaceModelImageSetId == default(Guid))
            {
                throw new ArgumentNullException(nameof(surfaceModelImageSetId));
            }

            var image = SurfaceModelImage.CreateNew(
                    surfaceModelImageSetId: surfaceModelImageSetId,
                    imageIndex: imageIndex,
                    state: status);

            // Saved on its own with auditing enabled. No transaction is opened here, so one is
            // shared only if the caller already has one open.
            image.Save(true);

            return image;
        }

        /// <summary>
        /// Counts the number of surface images in a given set.
        /// </summary>
        /// <param name="surfaceModelImageSetId">The surface model image set identifier.</param>
        /// <param name="state">The state of images to count.</param>
        /// <returns>An <see cref="Int32"/> instance.</returns>
        public int CountBySet(Guid surfaceModelImageSetId, SurfaceModelImageStatus? state)
        {
            if (surfaceModelImageSetId == default(Guid))
            {
                throw new ArgumentNullException(nameof(surfaceModelImageSetId), "A surface model image set ID is required.");
            }

            // Passing a null state is supported, and is passed straight through to the count.
            return SurfaceModelImage.CountBySet(surfaceModelImageSetId, state);
        }
    }
}
