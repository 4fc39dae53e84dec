/*
 * Validates uploads against an attribute type's accepted file types, creates the file record
 * inside a database transaction and an audit scope, streams the bytes to disk through a
 * caller-supplied callback, and writes a JPEG thumbnail for file types that support one. Reads
 * look up the record, derive the on-disk path from its stored file-system name, and return an open
 * read stream that the caller must dispose. On instances where IsConnect is false, a missing
 * thumbnail is generated on first request. Deletion removes the record and can also remove the
 * file and thumbnail from disk.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Galtetec.Compression;
using PDFtoImage;
using Silhouette.Api.Image;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Domain = Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using NodaTime;
using Silhouette.Api.Config;

namespace Silhouette.Api.AttributeFile
{
    public sealed class AttributeFileService : IAttributeFileService
    {
        /// <summary>
        /// Bounds passed to ImageResizer.ResizeImage for both image and PDF thumbnails.
        /// </summary>
        private const int ThumbnailWidth = 512;
        private const int ThumbnailHeight = 384;

        private readonly IDirectoryManager directoryManager;
        private readonly IAttributeRepository attributeRepository;
        private readonly IAttributeFileRepository attributeFileRepository;
        private readonly IFileSystem fileSystem;
        private readonly IAuditService auditService;
        private readonly IClock clock;
        private readonly IApplicationSettings applicationSettings;


        public AttributeFileService(
            IDirectoryManager directoryManager,
            IFileSystem fileSystem,
            IAttributeRepository attributeRepository,
            IAttributeFileRepository attributeFileRepository,
            IAuditService auditService,
            IClock clock,
            IApplicationSettings applicationSettings)
        {
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.attributeFileRepository = attributeFileRepository ?? throw new ArgumentNullException(nameof(attributeFileRepository));
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        /// <summary>
        /// Checks run in a fixed order: name length, extension, callback, content type, attribute
        /// type, and accepted file types. Each failure returns a Validation result before any
        /// record or file is created. fileName must not be null, because its Length is read outside
        /// the try block.
        /// </summary>
        public async Task<OperationResult<AttributeFileDto>> UploadAsync(Guid attributeTypeId, Guid? patientId, string fileName, string contentType, Func<Stream, Task> uploadCallback)
        {
            // A name of 255 characters passes, and one of 256 is rejected.
            if (fileName.Length > 255)
            {
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Validation,
                    new OperationError(nameof(fileName), $"The filename can not exceed {255} characters."));
            }

            // A name such as "report" has no extension and is rejected.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Validation,
                    new OperationError(nameof(fileName), "The filename must include an extension."));
            }

            if (uploadCallback == null)
            {
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Validation, $"No upload callback defined.");
            }

            // The content type must appear exactly in the mapping table, so a value like
            // "image/JPEG" is rejected as unaccepted.
            if (!AttributeFileTypeContentTypeMapping.TryGetAttributeFileType(contentType, out var type) || type == null)
            {
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Validation,
                    $"Content type '{contentType}' is not an accepted content type.");

            }

            var attributeType = attributeRepository.GetAttributeType(attributeTypeId);
            if (attributeType == null)
            {
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Validation,
                    $"No attribute type with id '{attributeTypeId}' found.");
            }

            // A null AcceptedFileTypes list accepts nothing, and the error message then lists no
            // types.
            if (attributeType.AcceptedFileTypes == null ||
                attributeType.AcceptedFileTypes.Contains(type.Value) == false)
            {
                string acceptedFileTypes = string.Join(", ", (attributeType.AcceptedFileTypes ?? Array.Empty<FileAttributeFileTypes>()));
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Validation,
                    $"File type '{type.Value}' is not an accepted file type of attribute type with id: {attributeTypeId}. Accepted types are: {acceptedFileTypes}");
            }

            try
            {

                // The id is generated up front so that the audit scope and the new record share
                // the same object id.
                var fileId = Guid.NewGuid();
                var creationDate = clock.GetCurrentInstant();
                // Commit is reached only after the callback has finished writing. If anything
                // before it throws, Commit is skipped and the catch below returns an Exception
                // result.
                using (var transaction = new DatabaseTransaction())
                {

                    // The scope is opened before Create, so record creation and the file write
                    // happen inside it. The action is chosen from the file type, and a null
                    // patientId yields AuditActionUnit.None.
                    using (BeginAuditActionScope(fileId, type.Value, patientId, creationDate))
                    {
                        var attributeFile = attributeFileRepository.Create(fileId, fileName, type.Value, contentType, creationDate.ToDateTimeUtc());
                        // The directory comes from the record's FileSystemFileName, which is the
                        // same derivation Get uses to find the file again.
                        string directory = DirectoryUtil.GetDirectoryFromFilename(directoryManager.GetFileNotesDirectory(), attributeFile.FileSystemFileName);
                        if (!fileSystem.Directory.Exists(directory))
                        {
                            fileSystem.Directory.CreateDirectory(directory);
                        }



                        var filePath = fileSystem.Path.Combine(directory, attributeFile.FileSystemFileName);
                        // The stream is disposed before Commit and before thumbnail generation
                        // reopens the file for reading.
                        using (var fileStream = fileSystem.File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            await uploadCallback(fileStream);
                        }
                        transaction.Commit();
                        // Thumbnailing runs after the commit. An exception here is caught below
                        // and reported as an Exception result, even though the record is already
                        // committed.
                        if (attributeFile.SupportsThumbnail)
                        {
                            GenerateThumbnail(type.Value, filePath);
                        }

                        // The returned date is the record's UploadedDate converted to an
                        // OffsetDateTime in UTC, not the instant read from the clock.
                        return OperationResult<AttributeFileDto>.Ok(new AttributeFileDto
                        {
                            Id = attributeFile.Id,
                            FileName = fileName,
                            SupportsThumbnail = attributeFile.SupportsThumbnail,
                            Type = type.Value,
                            IsAttached = true,
                            UploadedDate = DateHelper.ToOffsetDateTimeInUtc(attributeFile.UploadedDate)
                            // on upload is always attached.
                        });
                    }

                }

            }
            catch (Exception e)
            {
                // Only the exception message is returned. Any exception from the callback,
                // repository or file system ends up here.
                return OperationResult<AttributeFileDto>.Error(OperationStatus.Exception, e.Message);
            }
        }



        /// <summary>
        /// Returns NotFound in two cases: no record exists, or the record exists but its file is
        /// missing on disk. On success the caller owns the returned stream, and FileShare.Read lets
        /// other readers open the file at the same time.
        /// </summary>
        public OperationResult<Stream> Get(Guid id)
        {

            var attributeFile = attributeFileRepository.GetById(id);

            if (attributeFile == null)
            {
                return OperationResult<Stream>.Error(OperationStatus.NotFound, $"Could not find attribute file with id '{id}'");
            }

            var fileName = attributeFile.FileSystemFileName;
            var directory = DirectoryUtil.GetDirectoryFromFilename(directoryManager.GetFileNotesDirectory(), fileName);
            var filePath = fileSystem.Path.Combine(directory, fileName);
            if (!fileSystem.File.Exists(filePath))
            {
                return OperationResult<Stream>.Error(OperationStatus.NotFound, $"Could not find a file for attribute file with id '{id}'");
            }


            return OperationResult<Stream>.Ok(fileSystem.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));


        }

        public OperationResult<Stream> GetThumbnailStream(Guid id)
        {
            // NotFound result returned when the file type does not support thumbnails.
            OperationResult<Stream> ThumbnailNotFoundError() =>
                OperationResult<Stream>.Error(OperationStatus.NotFound, $"Could not find thumbnail for attribute file with id '{id}'");

            var attributeFile = attributeFileRepository.GetById(id);
            if (attributeFile == null)
            {

                return OperationResult<Stream>.Error(OperationStatus.NotFound,
                    $"Could not find attribute file with id '{id}'");
            }

            if (!attributeFile.SupportsThumbnail)
            {
                return ThumbnailNotFoundError();
            }

            // The path is built from the record id through GetDirectoryFromFileId. The existence
            // check and the final Open both use it, so a generated thumbnail is served only if it
            // is written at this path.
            var thumbnailFilePath = GetThumbnailPath(id, attributeFile);
            if (!fileSystem.File.Exists(thumbnailFilePath))
            {
                // When connected, thumbnails are only generated at upload.
                if (applicationSettings.IsConnect())
                {
                    return OperationResult<Stream>.Error(OperationStatus.NotFound,
                  $"Could not find thumbnail for attribute file with id '{id}'");
                }
                // Generate it this is a self hosted instance
                var filePath = directoryManager.GetAttributeFilePath(attributeFile.FileSystemFileName);
                // GenerateThumbnail returns false only for types outside FileTypesWithThumbnails.
                // Decoding or rendering errors throw instead.
                if (!GenerateThumbnail(attributeFile.FileType, filePath))
                {
                    return OperationResult<Stream>.Error(OperationStatus.NotFound,
                        $"Could not find thumbnail for attribute file with id '{id}'");
                }
            }

            // The caller must dispose the returned stream.
            return OperationResult<Stream>.Ok(fileSystem.File.Open(thumbnailFilePath, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        /// <summary>
        /// The record is fetched before deletion so that its file names are still available for
        /// removing the files from disk.
        /// </summary>
        public OperationResult Delete(Guid id, bool deleteFromFileSystem)
        {
            var attributeFile = attributeFileRepository.GetById(id);
            attributeFileRepository.Delete(id);
            
            // When false, the file and thumbnail stay on disk and only the record is removed.
            if (!deleteFromFileSystem)
            {
                return OperationResult.Ok();
            }

            DeleteFiles(attributeFile);

            return OperationResult.Ok();
        }

        private void DeleteFiles(Domain.AttributeFile attributeFile)
        {
            // Both the file and the thumbnail are looked for in the directory that
            // GetAttributeFileDirectory returns for the stored file name.
            var directory = directoryManager.GetAttributeFileDirectory(attributeFile.FileSystemFileName);

            DeleteFileFromFileSystem(directory, attributeFile.FileSystemFileName);
            DeleteFileFromFileSystem(directory, attributeFile.ThumbnailFileSystemFileName);
        }

        /// <summary>
        /// A missing file is skipped, so deleting an already-removed file does not throw.
        /// </summary>
        private void DeleteFileFromFileSystem(string directory, string fileName)
        {
            var file = fileSystem.Path.Combine(directory, fileName);
            if (fileSystem.File.Exists(file))
            {
                fileSystem.File.Delete(file);
            }
        }

        /// <summary>
        /// The returned scope is disposed by the caller's using block, which closes the audit
        /// action.
        /// </summary>
        private IDisposable BeginAuditActionScope(Guid fileId, FileAttributeFileTypes type, Guid? patientId, Instant creationDate)
        {
            return auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = GetAuditActionType(type),
                ActionDate = creationDate,
                AuditActionUnit = patientId.HasValue ? AuditActionUnit.ForPatient(patientId.Value) : AuditActionUnit.None,
                ObjectId = fileId
            });
        }

        /// <summary>
        /// Any enum value other than the four upload kinds throws. In UploadAsync this happens
        /// inside the try block, so it becomes an Exception result.
        /// </summary>
        private Domain.AuditAction GetAuditActionType(FileAttributeFileTypes type)
        {
            switch (type)
            {
                case FileAttributeFileTypes.Audio:
                    return Domain.AuditAction.AttributeFileAudioUpload;
                case FileAttributeFileTypes.Image:
                    return Domain.AuditAction.AttributeFileImageUpload;
                case FileAttributeFileTypes.Pdf:
                    return Domain.AuditAction.AttributeFilePdfUpload;
                case FileAttributeFileTypes.Video:
                    return Domain.AuditAction.AttributeFileVideoUpload;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// The thumbnail directory is derived from the file id, while the stored file's directory
        /// is derived from its file-system name.
        /// </summary>
        private string GetThumbnailPath(Guid id, Domain.AttributeFile attributeFile)
        {
            return fileSystem.Path.Combine(DirectoryUtil.GetDirectoryFromFileId(directoryManager.GetFileNotesDirectory(), id),
                    attributeFile.ThumbnailFileSystemFileName);
        }

        /// <summary>
        /// Returns false for types without thumbnails and true after the JPEG is saved. For
        /// example, "/d/ab12.png" produces "/d/ab12_thumbnail.jpg" next to the source file. Quality
        /// comes from JpegQuality in the application settings.
        /// </summary>
        private bool GenerateThumbnail(FileAttributeFileTypes type, string filePath)
        {
            if (Domain.AttributeFile.FileTypesWithThumbnails.Contains(type) == false)
            {
                return false;
            }

            // The extension is swapped by string replacement on the whole path, not by
            // Path.ChangeExtension.
            var thumbnailFilePath = filePath.Replace(Path.GetExtension(filePath), "_thumbnail.jpg");
            using (var image = GenerateThumbnailImage(type, filePath))
            {
                JPEGUtil.SaveJPEG(image, thumbnailFilePath, applicationSettings.JpegQuality);
            }

            return true;
        }

        /// <summary>
        /// Decodes the source and returns a new resized bitmap that the caller must dispose. The
        /// source image and all streams are disposed before the method returns.
        /// </summary>
        private System.Drawing.Bitmap GenerateThumbnailImage(FileAttributeFileTypes type, string filePath)
        {
 
            switch (type)
            {
                case FileAttributeFileTypes.Image:
                    using (var fileStream = fileSystem.File.Open(filePath, FileMode.Open, FileAccess.Read))
                    using (var im = System.Drawing.Image.FromStream(fileStream))
                    {
                        return ImageResizer.ResizeImage(im, ThumbnailWidth, ThumbnailHeight);
                    }
                case FileAttributeFileTypes.Pdf:
                    using (var fileStream = fileSystem.File.Open(filePath, FileMode.Open, FileAccess.Read))
                    using (var memoryStream = new MemoryStream())
                    {

                        // The PDF is rendered to JPEG bytes in memory, which leaves the stream
                        // positioned at its end.
                        Conversion.SaveJpeg(memoryStream, fileStream);
                        //reset stream position for reading
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        using (var im = System.Drawing.Image.FromStream(memoryStream))
                        {
                            return ImageResizer.ResizeImage(im, ThumbnailWidth, ThumbnailHeight);
                        }
                    }
                // Audio, video and any other value throw here. GenerateThumbnail checks
                // FileTypesWithThumbnails before calling this method.
                case FileAttributeFileTypes.Audio:
                case FileAttributeFileTypes.Video:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
