/*
 * Moves an assessment type definition into and out of a zip package. Export loads the data of one
 * version and collects its assessment actions and email templates. It reads the report template
 * file from disk and writes everything as zip entries. Import reverses this: Read turns the zip
 * into file content and ValidateInput checks it. Next the report template file is written to disk.
 * The type, its draft version, attribute sets, timeline summaries and actions are then saved in
 * one database transaction, and finally the cached definitions are dropped. Each import sets the
 * logChanges field, and the saves and deletes in this class read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Silhouette.Api.Admin;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;

namespace Silhouette.Api.AssessmentType
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public sealed partial class AssessmentTypeImportExport : IAssessmentTypeImportExport
    {
        /// <summary>
        /// Fixed entry names that Write creates and Read looks up; the two must stay identical for
        /// a package to round-trip.
        /// </summary>
        private const string ZipMetadataFileName = "assessmentType.xml";
        private const string ZipReportTemplateFileName = "reportTemplate.xml";

        private readonly IAssessmentActionConditionService assessmentActionConditionService;
        private readonly IAssessmentActionImportExport assessmentActionImportExport;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IDirectoryManager directoryManager;
        private readonly IFileSystem fileSystem;
        private readonly IAssessmentTypeService assessmentTypeService;
        private readonly ILicenseService licenseService;
        /// <summary>
        /// Import overwrites this field on every call. Saves and deletes made later during that
        /// import read it, so the flag belongs to the instance rather than to each call.
        /// </summary>
        private bool logChanges = true;
        /// <summary>
        /// Data types that may never be marked persistent; ValidateInput rejects any attribute type
        /// using one of these with IsPersistent set.
        /// </summary>
        private static readonly HashSet<AttributeTypeDataType> NonPersistentDataTypes = new HashSet<AttributeTypeDataType>
        {
            AttributeTypeDataType.Calculation,
        };

        public AssessmentTypeImportExport(IAssessmentTypeDataLoader assessmentTypeDataLoader,
                                          IDirectoryManager directoryManager,
                                          IFileSystem fileSystem,
                                          IAssessmentActionConditionService assessmentActionConditionService,
                                          IAssessmentActionImportExport assessmentActionImportExport,
                                          IAssessmentTypeService assessmentTypeService,
                                          ILicenseService licenseService)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.assessmentActionConditionService = assessmentActionConditionService ?? throw new ArgumentNullException(nameof(assessmentActionConditionService));
            this.assessmentActionImportExport = assessmentActionImportExport ?? throw new ArgumentNullException(nameof(assessmentActionImportExport));
            this.assessmentTypeService = assessmentTypeService ?? throw new ArgumentNullException(nameof(assessmentTypeService));
            this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        }

        /// <summary>
        /// Returns null only when ExportImpl returns null, which the controller turns into a 404.
        /// </summary>
        public MemoryStream Export(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            if (assessmentTypeVersionId == null) throw new ArgumentNullException(nameof(assessmentTypeVersionId));
            var exportData = ExportImpl(assessmentTypeVersionId);

            if (exportData == null) return null;

            var ms = new MemoryStream();
            Write(ms, exportData);
            // Rewinds the stream because writing left its position at the end. Write opens the
            // archive with leaveOpen set, so the stream is still usable here.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Attribute data comes from the given version. Actions and email templates are fetched by
        /// assessment type id alone, and the call returns both as a tuple. Report template bytes
        /// are null when the version has no template.
        /// </summary>
        public AssessmentTypeImportExportFileContent ExportImpl(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);

            var exportData = new AssessmentTypeImportExportFileContent();
            var assessmentActions = assessmentActionImportExport.Export(assessmentTypeVersionId.AssessmentTypeId);
            exportData.AssessmentTypeImportDto = PopulateAssessmentTypeImportDto(assessmentTypeData, assessmentActions.actions);
            exportData.ReportTemplate = PopulateReportTemplate(assessmentTypeData);
            exportData.EmailTemplates = assessmentActions.templates;
            return exportData;
        }

        /// <summary>
        /// Unlike the content overload, this one has no default for logChanges, so every stream
        /// caller chooses it explicitly.
        /// </summary>
        public void Import(Stream input, bool logChanges)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            var content = Read(input);
            Import(content, logChanges);
        }

        /// <summary>
        /// The order of steps matters. Validation runs before anything is written. The report
        /// template file is written to disk before, and outside, the database transaction. The type
        /// and the actions are then saved together. If either import throws, Commit is never
        /// reached.
        /// </summary>
        public void Import(AssessmentTypeImportExportFileContent content, bool logChanges = false)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            this.logChanges = logChanges;
            ValidateInput(content);
            CreateReportTemplateIfRequired(content);

            AssessmentType assessmentType;
            using (var tran = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                assessmentType = ImportAssessmentTypeImportDto(content.AssessmentTypeImportDto);
                assessmentActionImportExport.Import(content);
                tran.Commit();
            }

            // Runs only after a successful commit. It drops the cached definitions keyed by the
            // imported type id.
            assessmentTypeDataLoader.RemoveCachedDefinitions(assessmentType.Id);
        }

        private void CreateReportTemplateIfRequired(AssessmentTypeImportExportFileContent content)
        {
            if (content.ReportTemplate == null) return;

            // The file path comes from the id in the DTO's report template definition.
            // ValidateInput has already ensured that the definition exists whenever content bytes
            // are present.
            var reportTemplatePath = directoryManager.GetAssessmentReportTemplatePath(content.AssessmentTypeImportDto.ReportTemplate.Id);

            fileSystem.File.WriteAllBytes(reportTemplatePath, content.ReportTemplate);
        }

        private void ValidateInput(AssessmentTypeImportExportFileContent content)
        {
            var dto = content.AssessmentTypeImportDto;
            if (dto == null) throw new ValidationException("Missing ImportDto");

            // A wound assessment needs a set with the wound state key. Null attribute sets fail
            // this check as well.
            if (dto.Type == AssessmentType.Type.WoundAssessment)
            {
                if (dto.AttributeSets == null || dto.AttributeSets.All(set => set.AttributeSetKey != WoundStateConstants.WoundStateAttributeSetKey))
                {
                    throw new ValidationException("Wound assessments must contain the wound state set");
                }
            }

            // Flattens the attribute types of every set. One Calculation type marked persistent is
            // enough to reject the whole package.
            if (dto.AttributeSets.SelectMany(set => set.AttributeTypes).Any(t => NonPersistentDataTypes.Contains(t.DataType) && t.IsPersistent))
            {
                throw new ValidationException("Attribute types of data types that can not be made persistent marked as persistent.");
            }

            // Bytes and definition must be present together or absent together. For example,
            // template bytes with no definition compare true != false and throw; both missing
            // compares true == true and passes.
            if ((content.ReportTemplate == null) != (dto.ReportTemplate == null))
            {
                throw new ValidationException("Must provide both report template content and definition.");
            }

            // The patient details type must always allow inclusion in progress notes. System
            // assessment types, checked next, must never allow it.
            if (dto.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId && !dto.CanIncludeInProgressNote)
            {
                throw new ValidationException($"{nameof(dto.CanIncludeInProgressNote)} cannot be false for Patient Details.");
            }

            if (dto.CanIncludeInProgressNote && dto.Type.IsSystemAssessmentType())
            {
                throw new ValidationException($"{nameof(dto.CanIncludeInProgressNote)} can be true only for Patient/Wound assessments and Patient Notes.");
            }
        }

        private static void Write(Stream targetStream, AssessmentTypeImportExportFileContent content)
        {
            // Passes leaveOpen as true, so disposing the archive at the end of the method
            // finalises the zip but leaves the caller's stream open.
            using var archive = new ZipArchive(targetStream, ZipArchiveMode.Create, true);
            var xmlSerializer = new XmlSerializer(typeof(AssessmentTypeImportDto));

            // The metadata entry is always written. The report template entry only appears when
            // bytes exist, which matches Read treating it as optional.
            var assessmentTypeMetadataEntry = archive.CreateEntry(ZipMetadataFileName);
            using (var entryStream = assessmentTypeMetadataEntry.Open())
            {
                xmlSerializer.Serialize(entryStream, content.AssessmentTypeImportDto);
            }

            if (content.ReportTemplate != null)
            {
                var reportTemplateEntry = archive.CreateEntry(ZipReportTemplateFileName);
                using var entryStream = reportTemplateEntry.Open();

                entryStream.Write(content.ReportTemplate, 0, content.ReportTemplate.Length);
            }

            foreach (var emailTemplate in content.EmailTemplates)
            {
                // Each email template's Name becomes the entry name unchanged. Read only collects
                // entries whose name ends in ".cshtml", so only templates with that ending come
                // back in.
                var emailTemplateEntry = archive.CreateEntry(emailTemplate.Name);
                using var entryStream = emailTemplateEntry.Open();

                entryStream.Write(emailTemplate.Content, 0, emailTemplate.Content.Length);
            }
        }

        private static AssessmentTypeImportExportFileContent Read(Stream input)
        {
            using var archive = new ZipArchive(input, ZipArchiveMode.Read);

            var content = new AssessmentTypeImportExportFileContent();
            var metadataEntry = archive.GetEntry(ZipMetadataFileName);
            if (metadataEntry == null)
            {
                // A zip without the metadata entry stops the import before anything is
                // deserialized or saved.
                throw new InvalidOperationException($"Unable to locate {ZipMetadataFileName} in the zip file.");
            }

            // ToList reads every template right away, while the archive is still open. The archive
            // is disposed when the method returns, so a deferred query would fail later.
            content.EmailTemplates = archive
                .Entries
                .Where(archiveEntry => archiveEntry.Name.EndsWith(".cshtml"))
                .Select(archiveEntry =>
                {
                    var templateContent = new AssessmentTypeImportExportFileContent.TemplateContent();
                    templateContent.Name = archiveEntry.Name;
                    using (var entryStream = archiveEntry.Open())
                    {
                        templateContent.Content = ReadAllBytes(entryStream);
                    }

                    return templateContent;
                })
                .ToList();

            using (var entryStream = metadataEntry.Open())
            using (var entryReader = new StreamReader(entryStream))
            {
                var xmlSerializer = new XmlSerializer(typeof(AssessmentTypeImportDto));
                content.AssessmentTypeImportDto = (AssessmentTypeImportDto)xmlSerializer.Deserialize(entryReader);
            }

            // The report template entry is optional; when it is absent, ReportTemplate stays null.
            var reportTemplateEntry = archive.GetEntry(ZipReportTemplateFileName);
            if (reportTemplateEntry != null)
            {
                using var entryStream = reportTemplateEntry.Open();
                content.ReportTemplate = ReadAllBytes(entryStream);
            }

            return content;
        }

        /// <summary>
        /// Copies from the stream's current position to its end into a new array.
        /// </summary>
        private static byte[] ReadAllBytes(Stream input)
        {
            using var ms = new MemoryStream();
            input.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// The report template record is saved first, because the draft version then stores its id.
        /// Attribute sets come before timeline summaries, because summaries find their attribute
        /// types by key within the draft. The report name template is checked last, against the
        /// draft. A failure throws, so the surrounding transaction is not committed.
        /// </summary>
        private AssessmentType ImportAssessmentTypeImportDto(AssessmentTypeImportDto dto)
        {
            ImportReportTemplateRecord(dto);
            var (assessmentType, assessmentTypeVersion) = GetOrCreateDraftAssessmentType(dto);
            ImportAttributeSets(dto, assessmentType, assessmentTypeVersion);

            // A missing list is treated as empty. Existing summaries are then still soft-deleted,
            // and no new ones are created.
            dto.TimelineSummaries = dto.TimelineSummaries ?? Array.Empty<TimelineSummaryImportDto>();
            ImportTimelineSummary(dto, assessmentTypeVersion);

            if (!string.IsNullOrWhiteSpace(dto.ReportNameTemplate))
            {
                var validationResult = ValidateAssessmentTypeReportNameTemplate(dto.AssessmentTypeId, dto.ReportNameTemplate);
                if (!validationResult.Success)
                {
                    throw new InvalidOperationException($"The report template name is invalid. {validationResult.GetErrorMessageForException()}");
                }
            }

            return assessmentType;
        }

        private void ImportReportTemplateRecord(AssessmentTypeImportDto dto)
        {
            if (dto.ReportTemplate != null)
            {
                // An existing record takes the imported name and has its isDeleted flag cleared.
                // Otherwise a new record is created under the imported id, which keeps the id the
                // DTO refers to.
                var existingReportTemplate = ReportTemplate.Load(dto.ReportTemplate.Id, true);
                if (existingReportTemplate == null)
                {
                    existingReportTemplate = ReportTemplate.CreateNew(dto.ReportTemplate.Name);
                    existingReportTemplate.Row.id = dto.ReportTemplate.Id;
                }
                else
                {
                    existingReportTemplate.Name = dto.ReportTemplate.Name;
                    existingReportTemplate.Row.isDeleted = false;
                }
                existingReportTemplate.Save(logChanges);
            }
        }

        private void ImportTimelineSummary(AssessmentTypeImportDto dto, AssessmentTypeVersion draftAssessmentTypeVersion)
        {
            // Remove existing time lines
            var existingTimelineSummaries = DataAccess.Domain.TimelineSummary.SelectByAssessmentTypeVersion(draftAssessmentTypeVersion.Id);
            // Every summary of the draft is deleted softly before the imported list is recreated,
            // so the import replaces the set rather than merging into it.
            foreach (var timelineSummary in existingTimelineSummaries)
            {
                timelineSummary.Delete(hardDelete: false, logChanges: logChanges);
            }

            // Only attribute types of the draft whose key appears in the imported summaries are
            // kept. First below throws InvalidOperationException when a summary names a key that
            // is not in the draft.
            var allAttributeTypesForAssessmentType = AttributeType.SelectByAssessmentTypeVersion(draftAssessmentTypeVersion.Id)
                                                                   .Where(i => dto.TimelineSummaries.Select(x => x.AttributeTypeKey).Contains(i.AttributeTypeKey)).ToArray();

            // Order follows the DTO array. For example, three summaries get order values 0, 1 and
            // 2.
            var order = 0;
            foreach (var timelineSummaryDto in dto.TimelineSummaries)
            {
                var newTimelineSummary = DataAccess.Domain.TimelineSummary.CreateNew(draftAssessmentTypeVersion.Id,
                                                                   allAttributeTypesForAssessmentType.First(i => i.AttributeTypeKey == timelineSummaryDto.AttributeTypeKey).Id,
                                                                   timelineSummaryDto.Label,
                                                                   order++);
                newTimelineSummary.Save(logChanges);
            }
        }

        private (AssessmentType assessmentType, AssessmentTypeVersion assessmentTypeVersion) GetOrCreateDraftAssessmentType(AssessmentTypeImportDto dto)
        {
            // If a draft already exists, the type row must also exist and keep the same type kind;
            // a mismatch throws.
            var draftAssessmentTypeVersion = AssessmentTypeVersion.GetDraft(dto.AssessmentTypeId);
            AssessmentType assessmentType;

            if (draftAssessmentTypeVersion != null)
            {
                assessmentType = AssessmentType.Load(dto.AssessmentTypeId);
                if (assessmentType == null)
                {
                    throw new ValidationException($"Assessment type {dto.AssessmentTypeId} is not present when there is a Draft Assessment Type version present.");
                }
                if (dto.Type != assessmentType.AssessmentTypeType)
                {
                    throw new ValidationException($"Type of imported assessment does not match. Found {dto.Type} expected {assessmentType.AssessmentTypeType}");
                }
            }
            else
            {
                // With no draft yet, the type row is loaded or created and undeleted. It is given
                // the imported id and type, and a new draft version is made for it. The order
                // index is assigned here, so it is also reset when an existing type row was
                // loaded.
                assessmentType = AssessmentType.Load(dto.AssessmentTypeId, true) ?? AssessmentType.CreateNew();
                assessmentType.Row.isDeleted = false;
                assessmentType.Row.id = dto.AssessmentTypeId;
                assessmentType.AssessmentTypeType = dto.Type;

                draftAssessmentTypeVersion = AssessmentTypeVersion.CreateNew(
                    assessmentType.Id,
                    AssessmentTypeVersion.DraftVersion,
                    AssessmentTypeVersionType.Draft,
                    dto.Name,
                    dto.Description);

                assessmentType.Row.orderIndex = assessmentTypeService.GetNextOrderIndex(dto.Type);
            }

            assessmentType.Abbreviation = dto.Abbreviation;

            assessmentType.CanIncludeInProgressNote = dto.CanIncludeInProgressNote;
            assessmentType.IsAllNotesIncluded = dto.IsAllNotesIncluded;

            // The patient details type always gets its fixed rights; the imported rights only
            // apply to other types.
            assessmentType.ApplicationRightsProp = assessmentType.Id == PatientDetailsIds.DetailsAssessmentTypeId
                                                     ? PatientDetailsIds.PatientDetailsAssessmentTypeApplicationRights
                                                     : dto.ApplicationRights;

            draftAssessmentTypeVersion.Description = dto.Description;
            draftAssessmentTypeVersion.Name = dto.Name;
            draftAssessmentTypeVersion.ReportNameTemplate = dto.ReportNameTemplate;
            draftAssessmentTypeVersion.ReportTemplateId = dto.ReportTemplate?.Id;

            // Rows are only saved when something actually changed, and the type row is saved
            // before the draft version.
            if (assessmentType.IsDirty) assessmentType.Save(logChanges);
            if (draftAssessmentTypeVersion.IsDirty) draftAssessmentTypeVersion.Save(logChanges);
            return (assessmentType, draftAssessmentTypeVersion);
        }

        private byte[] PopulateReportTemplate(AssessmentTypeData assessmentTypeData)
        {
            // Returns null when the version has no report template; Write then adds no template
            // entry.
            if (!assessmentTypeData.AssessmentTypeVersion.ReportTemplateId.HasValue) return null;

            var reportTemplatePath = directoryManager.GetAssessmentReportTemplatePath(assessmentTypeData.AssessmentTypeVersion.ReportTemplateId.Value);

            return fileSystem.File.ReadAllBytes(reportTemplatePath);
        }

        private AssessmentTypeImportDto PopulateAssessmentTypeImportDto(AssessmentTypeData assessmentTypeData, IReadOnlyList<AssessmentActionImportDto> assessmentActionImportDtos)
        {
            var attributeSets = new List<AttributeSetImportDto>();
            foreach (var set in assessmentTypeData.Sets)
            {
                // Sets with the order attribute set key are always left out of the package.
                if (set.AttributeSetKey == DataAccessConstants.OrderAttributeSetKey) continue;

                attributeSets.Add(new AttributeSetImportDto(set, assessmentTypeData));
            }

            var timelineSummaries = assessmentTypeData.TimelineSummaries.Select(timelineSummary => new TimelineSummaryImportDto(timelineSummary, assessmentTypeData));

            var assessmentTypeVersion = assessmentTypeData.AssessmentTypeVersion;

            ReportTemplateImportDto templateImportDto = null;

            if (assessmentTypeVersion.ReportTemplateId.HasValue)
            {
                var reportTemplate = ReportTemplate.Load(assessmentTypeVersion.ReportTemplateId.Value);
                templateImportDto = new ReportTemplateImportDto(reportTemplate);
            }

            // The name, description, type, rights and flags all come from the version data rather
            // than the type row. The lazy timeline query is run by ToArray inside this
            // initializer.
            var dto = new AssessmentTypeImportDto
            {
                AssessmentTypeId = assessmentTypeVersion.AssessmentTypeId,
                Name = assessmentTypeVersion.Name,
                Description = assessmentTypeVersion.Description,

                Type = assessmentTypeVersion.AssessmentTypeType,
                ApplicationRights = assessmentTypeVersion.ApplicationRights,

                AttributeSets = attributeSets.ToArray(),
                TimelineSummaries = timelineSummaries.ToArray(),
                ReportNameTemplate = assessmentTypeVersion.ReportNameTemplate,
                Abbreviation = assessmentTypeVersion.Abbreviation,
                ReportTemplate = templateImportDto,
                AssessmentActions = assessmentActionImportDtos.ToArray(),
                CanIncludeInProgressNote = assessmentTypeVersion.CanIncludeInProgressNote,
                IsAllNotesIncluded = assessmentTypeVersion.IsAllNotesIncluded
            };
            return dto;
        }

        /// <summary>
        /// Always validates against the draft version, because import writes only into the draft.
        /// </summary>
        private IOperationResult ValidateAssessmentTypeReportNameTemplate(Guid assessmentTypeId, string reportTemplateName)
        {
            return assessmentActionConditionService.ValidateReportNameTemplate(new AssessmentTypeReportNameTemplateDto
            {
                AssessmentTypeId = assessmentTypeId,
                ReportNameTemplate = reportTemplateName,
                DefinitionVersion = AssessmentTypeVersion.DraftVersion
            });
        }
    }
}
