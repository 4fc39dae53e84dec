/*
 * Copies the file attachments held on a patient's attributes, or on an assessment's wound
 * attributes, into a data archive directory. Both public methods keep only attributes whose type
 * is a file type, follow their link records to the stored attribute files, and copy each file
 * through CopyFile. CopyFile picks a destination name that does not clash with an existing file.
 * Copy problems come back as a list of messages rather than exceptions, so the caller can carry on
 * with the rest of the archive.
 */
using Silhouette.Api.ClinicalExport;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;

namespace Silhouette.Api.DataArchive
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    public class DataArchiveDocumentExport : IDataArchiveDocumentExport
    {
        private readonly IFileSystem fileSystem;
        private readonly IAttributeFileRepository attributeFileRepository;
        private readonly IDirectoryManager directoryManager;
        private readonly IAssessmentRepository assessmentRepository;

        /// <summary>
        /// The set of file-typed attribute type ids is built on first use and then reused for every
        /// call on this instance.
        /// </summary>
        private readonly Lazy<HashSet<Guid>> fileAttributeTypeIds =
                                  new Lazy<HashSet<Guid>>(() =>
                                      AttributeType.GetAttributeTypesOfType(DataAccess.DataTypes.AttributeTypeDataType.FILE));

        public DataArchiveDocumentExport(IFileSystem fileSystem, IAttributeFileRepository attributeFileRepository, 
            IDirectoryManager directoryManager, IAssessmentRepository assessmentRepository)
        {
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.attributeFileRepository = attributeFileRepository ?? throw new ArgumentNullException(nameof(attributeFileRepository));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
        }

        /// <summary>
        /// Returns the error messages collected while copying; an empty list means every linked
        /// file was copied or there was nothing to copy.
        /// </summary>
        public List<string> ExportPatientNoteDocuments(Patient patient, string outputDirectory)
        {
            if (patient is null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            if (string.IsNullOrEmpty(outputDirectory))
            {
                throw new ArgumentNullException(nameof(outputDirectory));
            }

            var errors = new List<string>();
            var patientAttributes = PatientAttribute.SelectByPatient(patient.Id);
            if (patientAttributes.Any())
            {
                // One attribute can link to several files, so SelectMany flattens the links.
                // ToList resolves every file record before the first copy begins.
                var fileAttributes = patientAttributes
                    .Where(x => fileAttributeTypeIds.Value.Contains(x.attributeTypeFk))
                    .SelectMany(pa => PatientAttributeAttributeFile.GetByPatientAttributeId(pa.id))
                    .Select(fileId => attributeFileRepository.GetById(fileId.AttributeFileId))
                    .ToList();

                foreach (var attributeFile in fileAttributes)
                {
                    CopyFile(attributeFile, outputDirectory, errors);
                }
            }

            return errors;
        }

        /// <summary>
        /// The wound attributes are looked up by treating assessmentId as a series id in the
        /// assessment repository; the rest of the flow matches ExportPatientNoteDocuments.
        /// </summary>
        public List<string> ExportPatientAssessmentDocuments(Patient patient, string outputDirectory, Guid assessmentId)
        {
            if (patient is null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            if (string.IsNullOrEmpty(outputDirectory))
            {
                throw new ArgumentNullException(nameof(outputDirectory));
            }

            var errors = new List<string>();
            var woundAttributes = assessmentRepository.GetWoundAttributesBySeriesId(assessmentId);
            if (woundAttributes.Any())
            {
                var fileAttributes = woundAttributes
                    .Where(x => fileAttributeTypeIds.Value.Contains(x.attributeTypeFk))
                    .SelectMany(pa => WoundAttributeAttributeFile.GetByWoundAttributeId(pa.id))
                    .Select(fileId => attributeFileRepository.GetById(fileId.AttributeFileId))
                    .ToList();

                foreach (var attributeFile in fileAttributes)
                {
                    CopyFile(attributeFile, outputDirectory, errors);
                }
            }

            return errors;
        }

        private void CopyFile(DataAccess.Domain.AttributeFile attributeFile, 
            string outputDirectory, List<string> errors)
        {
            // Both paths are resolved outside the try, so only the existence check and the copy
            // itself are turned into error messages.
            var sourceFilePath = directoryManager.GetAttributeFilePath(attributeFile.FileSystemFileName);
            var destinationFilePath = GetUniquePath(outputDirectory, attributeFile.FileName);

            try
            {
                // A missing source file is reported and skipped, so one lost file does not stop
                // the others from being copied.
                if (!fileSystem.File.Exists(sourceFilePath))
                {
                    errors.Add ($"Source file '{sourceFilePath}' does not exist.");
                    return;
                }

                // Copy does not overwrite. If a file appears at the chosen path after
                // GetUniquePath checked it, the copy throws and is recorded below.
                fileSystem.File.Copy(sourceFilePath, destinationFilePath);
            }
            catch (Exception ex)
            {
                errors.Add($"Error copying file '{sourceFilePath}': {ex.Message}");
            }
        }

        /// <summary>
        /// Tries the original name first, then adds a counter that starts at 2, always to the
        /// original base name. For example, if "scan.pdf" exists the result is "scan_2.pdf", and if
        /// that also exists it becomes "scan_3.pdf".
        /// </summary>
        private string GetUniquePath(string directory, string filename)
        {
            var fileNameNoExt = fileSystem.Path.GetFileNameWithoutExtension(filename);
            var ext = fileSystem.Path.GetExtension(filename);
            var counter = 2;
            
            while (true)
            {
                var path = fileSystem.Path.Combine(directory, filename);
                if (!fileSystem.File.Exists(path))
                {
                    return path;
                }
                filename = $"{fileNameNoExt}_{counter++}{ext}";
            }
        }
    }
}
