/*
 * Writes a patient's images into a data archive directory: either the images of one assessment or,
 * when no assessment id is given, the patient's unassigned uploads. Captures are loaded with their
 * outlines and rulers, sorted newest first, and numbered by position. Each image that has a scan
 * data record is exported plain, and exported a second time with outlines and rulers drawn when it
 * carries annotations. Each failure is collected as a message instead of being thrown.
 */
using NodaTime;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace Silhouette.Api.DataArchive
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    /// <summary>
    /// Exports the images and attachments for a data archive.
    /// </summary>
    public class DataArchiveImageExporter : IDataArchiveImageExporter
    {
        private readonly IImageExporter imageExporter;
        private readonly IFileSystem fileSystem;
        private readonly IScanDataRecordRepository scanDataRecordRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;

        /// <summary>
        /// Initialises a new instance of <see cref="DataArchiveImageExporter"/>
        /// </summary>
        /// <param name="imageExporter">Image export service</param>
        /// <param name="fileSystem">File system instance</param>
        /// <param name="scanDataRecordRepository">Scan data repository instance</param>
        /// <param name="imageCaptureRepository">Image capture repository instance</param>
        /// <exception cref="ArgumentNullException">One of the arguments is null.</exception>
        public DataArchiveImageExporter(IImageExporter imageExporter, IFileSystem fileSystem, 
            IScanDataRecordRepository scanDataRecordRepository,
            IImageCaptureRepository imageCaptureRepository)
        {
            this.imageExporter = imageExporter ?? throw new ArgumentNullException(nameof(imageExporter));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
        }

        /// <summary>
        /// Returns the messages for skipped or failed images; an empty list means every image was
        /// written.
        /// </summary>
        public List<string> ExportImages(Patient patient, string outputDirectory, Guid? assessmentId = null)
        {
            if (patient is null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            if (string.IsNullOrEmpty(outputDirectory))
            {
                throw new ArgumentNullException(nameof(outputDirectory));
            }

            // A Guid.Empty assessment id counts as no assessment, so it selects the unassigned
            // uploads and adds dates to the file names.
            var hasAssessmentId = assessmentId.HasValue && assessmentId.Value != Guid.Empty;
            var allImages = hasAssessmentId ? GetAssessmentImages(assessmentId.Value) : GetUnassignedImages(patient.Id);

            var errors = new List<string>();
            // A numbered loop is used because the file number comes from the image's position. A
            // skipped image still takes its number, so with three images where the second has no
            // scan data record, the files are numbered 1 and 3.
            for (var i = 0; i < allImages.Length; i++)
            {
                var image = allImages[i];

                // Skip images whose scan data record is missing.
                if (!scanDataRecordRepository.Exists(image.Id))
                {
                    var assessmentPhrase = hasAssessmentId ? $"The image is assigned to assessment '{assessmentId.Value}'." : "The image is not assigned to an assessment.";
                    errors.Add($"The SDR for image '{image.Id}' was not found and will not be included in the archive. " +
                        $"Patient: '{patient.DomainId}' Id: '{patient.Id}'. {assessmentPhrase}");
                    continue;
                }

                var imageNumber = i + 1;
                var hasAnnotations = HasAnnotations(image);

                var imageOptions = new ImageOptions
                {
                    Id = image.Id,
                    Export = true,
                };
                // The plain and the annotated export each have their own try, so a failure of one
                // does not stop the other.
                try
                {
                    ExportImage(imageOptions, image, outputDirectory, imageNumber, hasAssessmentId);
                }
                catch (Exception ex)
                {
                    var msg = $"Failed to export image without annotations '{image.Id}' for patient '{patient.DomainId}' Id: '{patient.Id}'. {ex.Message}";
                    errors.Add(msg);
                }
                if (hasAnnotations)
                {
                    var annotatedImageOptions = new ImageOptions
                    {
                        Id = image.Id,
                        Export = true,
                        DrawOutlines = true,
                        DrawRulers = true,
                    };
                    try
                    {
                        ExportImage(annotatedImageOptions, image, outputDirectory, imageNumber, hasAssessmentId);
                    }
                    catch (Exception ex)
                    {
                        var msg = $"Failed to export image with annotations '{image.Id}' " +
                            $"for patient '{patient.DomainId}' Id: '{patient.Id}'. {ex.Message}";
                        errors.Add(msg);
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Any ruler counts as an annotation. A single outline whose point list is empty does not,
        /// because that outline is already rendered into the image. A single outline whose Points
        /// is null makes the comparison false and returns true.
        /// </summary>
        private static bool HasAnnotations(ImageDto image)
        {
            var hasRulers = image.Rulers != null && image.Rulers.Any();
            var hasOutlines = image.Outlines != null && image.Outlines.Any();

            if (!hasOutlines && !hasRulers)
            {
                return false;
            }

            if (hasRulers) // any ruler
            {
                return true;
            }

            // If only one outline and the points list is empty then it is an anti-outline
            if (image.Outlines.Length == 1)
            {
                if (image.Outlines[0]?.Points?.Length == 0)
                {
                    // It was an anti-outline, but this has already been rendered on the image;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Throws ApplicationException when the exporter reports failure; ExportImages catches it
        /// and turns it into a message.
        /// </summary>
        private void ExportImage(ImageOptions imageOptions, ImageDto imageDto, string outputDirectory, int imageNumber, bool isAssignedToAssessment)
        {
            var exportResult = imageExporter.ExportImage(imageOptions);
            if (!exportResult.Success)
            {
                throw new ApplicationException($"Unable to export image in state {exportResult.State}.");
            }

            var annotatedPhrase = string.Empty;
            var hasAnnotations = imageOptions.DrawRulers || imageOptions.DrawOutlines;
            if (hasAnnotations)
            {
                // Append to filename
                annotatedPhrase = "_annotated";
            }

            // Only an image/png content type, in any letter case, gives ".png"; every other
            // content type is saved as ".jpeg".
            var isPng = string.Equals(exportResult.Response.ContentType, "image/png", StringComparison.OrdinalIgnoreCase);
            var extension = isPng ? ".png" : ".jpeg";

            // Add datetime if in unassigned captures
            var dateAppend = string.Empty;
            if (!isAssignedToAssessment)
            {
                // The round-trip style format yields "yyyy-MM-ddTHHmmss+hh:mm"; removing the
                // colons leaves the offset as "+hhmm" and keeps the file name free of colons.
                dateAppend = imageDto.Date.ToDateTimeOffset().ToString("yyyy-MM-ddTHHmmsszzz").Replace(":", string.Empty);
            }

            var spaceAppend = isAssignedToAssessment ? string.Empty : " ";
            // Assigned images get names such as "1.jpeg" and "1_annotated.jpeg". Unassigned images
            // get the number, a space and the capture date, such as "2 <date>.png".
            var filename = $"{imageNumber}{spaceAppend}{dateAppend}{annotatedPhrase}{extension}";
            var path = fileSystem.Path.Combine(outputDirectory, filename);

            // FileMode.Create replaces any file already at this path; the result's generator
            // writes the image bytes into the stream, which is closed when the block ends.
            using (var fs = fileSystem.FileStream.New(path, FileMode.Create))
            {
                exportResult.Response.FileGenerator.Invoke(fs);
            }
        }

        private ImageDto[] GetUnassignedImages(Guid patientId)
        {
            // Excludes archived uploads
            // Essentially a list of the uploaded files for the patient
            var repoUploads = imageCaptureRepository.GetUnassignedByPatient(patientId, false);

            return ToImageDto(repoUploads);
        }

        private ImageDto[] GetAssessmentImages(Guid assessmentId)
        {
            // Don't check if the assessment exists, as if there are no images, it will return an empty collection.
            var repoAssessment = imageCaptureRepository.GetByAssessment(assessmentId);
            return ToImageDto(repoAssessment);
        }

        /// <summary>
        /// A null source gives an empty array. Outlines and rulers are queried once per capture,
        /// and sorting by instant ignores the offsets, so image number 1 is always the most recent
        /// capture.
        /// </summary>
        private static ImageDto[] ToImageDto(IEnumerable<ImageCapture> imageCaptures)
        {
            if (imageCaptures is null)
            {
                return Array.Empty<ImageDto>();
            }

            return imageCaptures.Select(image =>
                   ImageMapper.MapImage(image, Outline.SelectByImageCaptureId(image.Id),
                   Ruler.SelectByImageCapture(image.Id)))
                   .OrderByDescending(imageCapture => imageCapture.Date, OffsetDateTime.Comparer.Instant)
                   .ToArray();
        }
    }
}
