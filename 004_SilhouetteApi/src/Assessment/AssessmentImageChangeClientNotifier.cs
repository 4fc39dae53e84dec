/*
 * Compares the images of an assessment before and after a change and informs clients, through
 * IClientNotification, of images that were newly assigned, returned to the bucket or newly
 * deleted. The public SendNotifications normalises its input, CalculateNotifications matches each
 * modified image against the original ids and sorts it into at most one of three lists, and the
 * private overload sends the notifications for each list that is not empty.
 */
using Silhouette.Api.Image;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Assessment
{
    public class AssessmentImageChangeClientNotifier : IAssessmentImageChangeClientNotifier
    {
        private readonly IClientNotification clientNotification;

        public AssessmentImageChangeClientNotifier(IClientNotification clientNotification)
        {
            this.clientNotification = clientNotification ?? throw new ArgumentNullException(nameof(clientNotification));
        }

        public void SendNotifications(IReadOnlyList<ImageCapture> originalImages, IReadOnlyList<ImageCapture> modifiedImages)
        {
            // A null original list is treated as empty, so every modified image then counts as
            // unknown.
            originalImages ??= new ImageCapture[0];

            if (modifiedImages is null || !modifiedImages.Any())
            {
                // nothing to do.
                return;
            }

            (var assignedImages, var returnedImages, var deletedImages) =
                CalculateNotifications(originalImages, modifiedImages);

            SendNotifications(
                assignedImages,
                returnedImages,
                deletedImages);
        }

        /// <summary>
        /// Classification rules: deleted and unknown goes to the deleted list; deleted and known is
        /// ignored; unassigned and known goes to the returned list; unassigned and unknown is
        /// ignored; assigned and unknown goes to the assigned list; assigned and known is ignored.
        /// For example, with originals {A} and modified {A unassigned, B assigned}, A is returned
        /// and B is assigned.
        /// </summary>
        private static (List<ImageCapture>, List<ImageCapture>, List<ImageCapture>)
            CalculateNotifications(IReadOnlyList<ImageCapture> originalImages, IReadOnlyList<ImageCapture> modifiedImages)
        {
            HashSet<Guid> knownImageIds = new HashSet<Guid>(originalImages.Select(i => i.Id));
            var assignedImages = new List<ImageCapture>();
            var returnedImages = new List<ImageCapture>();
            var deletedImages = new List<ImageCapture>();

            foreach (var modifiedImage in modifiedImages)
            {
                bool isKnownImage = knownImageIds.Contains(modifiedImage.Id);

                if (modifiedImage.IsDeleted)
                {
                    if (!isKnownImage)
                    {
                        deletedImages.Add(modifiedImage);
                    }

                    // Once an image has been soft-deleted, we don't care about anything that happens afterwards.
                    continue;
                }

                // A null wound attribute foreign key marks the image as unassigned.
                if (modifiedImage.Row.woundAttributeFk == null)
                {
                    // A previously known image that is no longer assigned has been returned.
                    if (isKnownImage)
                    {
                        returnedImages.Add(modifiedImage);
                    }

                    // Not assigned nothing else to do.
                    continue;
                }

                // Some form of assignment.
                // If we have a previous version, and so it was already in this state, don't raise an event.
                if (isKnownImage)
                {
                    continue;
                }
                assignedImages.Add(modifiedImage);
            }

            return (assignedImages, returnedImages, deletedImages);
        }
        
        private void SendNotifications(
            List<ImageCapture> assignedImages,
            List<ImageCapture> returnedImages,
            List<ImageCapture> deletedImages)
        {
            if (assignedImages.Any())
            {
                // The patient id of the first assigned image is used for the whole batch, which is
                // sent as one notification containing only the image ids.
                Guid patientId = assignedImages[0].PatientId;
                clientNotification.ImagesAssigned(
                    patientId, 
                    assignedImages
                        .Select(image => new M2.Api.Dtos.ImageCaptureIdDto { Id = image.Id })
                        .ToList());
            }

            if (returnedImages.Any())
            {
                // Returned images are mapped to raw images and sent together in a single call.
                clientNotification.ImagesReturnedToBucket(
                    returnedImages
                        .Select(ImageMapper.MapImageToRawImage)
                        .ToList());
            }

            if (deletedImages.Any())
            {
                // Deleted images are sent one notification each rather than as a batch.
                foreach (var deletedImage in deletedImages)
                {
                    clientNotification.ImageDeleted(ImageMapper.MapImageToRawImage(deletedImage));
                }
            }
        }
    }
}
