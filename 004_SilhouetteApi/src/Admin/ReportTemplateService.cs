/*
 * Manages report templates. Each template's id and name are kept through the repository, and its
 * XML content is kept as a file whose path the application settings derive from the id. A built-in
 * Standard template exists only in code, under a fixed id. It is placed at the head of every list,
 * served from the single-session report default, and refused on update and delete. A save runs the
 * CanSave checks, then writes the record, and only then writes the file, using the saved id. A
 * delete first checks that no assessment type version uses the template, then removes the record
 * and the file.
 */
using log4net;
using Silhouette.Api.Config;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.SingleAssessment;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Xml;

namespace Silhouette.Api.Admin
{
    public class ReportTemplateService : IReportTemplateService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportTemplateService));

        /// <summary>
        /// Never stored in the repository; each lookup compares against this id before touching
        /// storage.
        /// </summary>
        public static readonly Guid StandardReportTemplateId = new Guid("8d3e8d07-a8fd-4b63-b5cc-2ab3c6c0b96a");

        /// <summary>
        /// Applied to the name after trimming, so 50 characters plus surrounding spaces still pass.
        /// </summary>
        public const int MaxNameLength = 50;

        private readonly IReportTemplateRepository reportTemplateRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// All file access goes through this abstraction, so a substitute file system can stand in
        /// for the real disk.
        /// </summary>
        private readonly IFileSystem fileSystem;

        public ReportTemplateService(IReportTemplateRepository reportTemplateRepository, IAssessmentRepository assessmentRepository, IApplicationSettings applicationSettings, IFileSystem fileSystem)
        {
            this.reportTemplateRepository = reportTemplateRepository ?? throw new ArgumentNullException(nameof(reportTemplateRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }
        private static ReportTemplateDto StandardReportTemplateDto()
        {
            return new ReportTemplateDto()
            {
                Id = StandardReportTemplateId,
                Name = "Standard"
            };
        }

        public IOperationResult<IReadOnlyList<ReportTemplateDto>> Get()
        {
            var reportTemplates = reportTemplateRepository.Get();
            var result = reportTemplates.Select(rt => Map(rt)).ToList();
            // Standard always comes first: two stored templates give a list of three, with
            // Standard at index 0.
            result.Insert(0, StandardReportTemplateDto());
            return OperationResult<IReadOnlyList<ReportTemplateDto>>.Ok(result);
        }

        public IOperationResult<ReportTemplateDto> Get(Guid id)
        {
            if (id == StandardReportTemplateId)
                return OperationResult<ReportTemplateDto>.Ok(StandardReportTemplateDto());

            var reportTemplate = reportTemplateRepository.Get(id);
            var result = Map(reportTemplate);
            // Map yields null when the repository returned no record, which becomes NotFound.
            if (result == null)
                return OperationResult<ReportTemplateDto>.Error(OperationStatus.NotFound, $"No report template info found for Id '{id}'");

            return OperationResult<ReportTemplateDto>.Ok(result);
        }

        private ReportTemplateDto Map(ReportTemplate rt)
        {
            if (rt != null)
                return new ReportTemplateDto
                {
                    Id = rt.Row.id,
                    Name = rt.Row.name
                };
            return null;
        }

        public IOperationResult<Stream> GetReportTemplate(Guid reportTemplateId)
        {
            if (reportTemplateId == StandardReportTemplateId)
                return OperationResult<Stream>.Ok(SingleSessionReport.DefaultReportTemplate);

            // The file path is derived from the id alone, so read, write and delete all address
            // the same file.
            var reportTemplateFilePath = applicationSettings.GetAssessmentReportTemplateFilename(reportTemplateId);
            if (fileSystem.File.Exists(reportTemplateFilePath))
                return OperationResult<Stream>.Ok(fileSystem.FileStream.New(reportTemplateFilePath, FileMode.Open, FileAccess.Read, FileShare.Read));

            return OperationResult<Stream>.Error(OperationStatus.NotFound, $"No report template found for Id '{reportTemplateId}'");
        }

        /// <summary>
        /// Returns at the first failed rule, so the list holds at most one error; the order of the
        /// checks decides which message is reported.
        /// </summary>
        private IReadOnlyList<OperationError> CanSave(Guid? id, string name, byte[] template)
        {
            var errors = new List<OperationError>();

            // A template file is required only on create; an update may change just the name and
            // keep the existing file.
            if (!id.HasValue)
            {
                if (template == null || template.Length == 0)
                {
                    errors.Add(new OperationError("template", "A report template must be provided when adding a new report template."));
                    return errors;
                }
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                errors.Add(new OperationError("name", "A report template name cannot be blank."));
                return errors;
            }

            var trimmedName = name.Trim();

            if (trimmedName.Length > MaxNameLength)
            {
                errors.Add(new OperationError("name", "The report template name is too long."));
                return errors;
            }

            // Uniqueness is checked against the trimmed name, so "  Weekly " collides with an
            // existing "Weekly".
            var otherReportTemplateWithName = reportTemplateRepository.Get(trimmedName);

            // A match is a conflict on create, but on update it is allowed when the match is the
            // same record, so a template can keep its own name.
            if ((!id.HasValue && otherReportTemplateWithName != null) ||
                (id.HasValue && otherReportTemplateWithName != null && otherReportTemplateWithName.Id != id))
            {
                errors.Add(new OperationError("name", "The report template name has already been used."));
                return errors;
            }

            // This check follows the name checks, so a blank name on the Standard id reports the
            // name error instead.
            if (id == StandardReportTemplateId)
            {
                errors.Add(new OperationError("id", "Standard Report Template details cannot be changed."));
                return errors;
            }

            if (id.HasValue && ReportTemplate.Load(id.Value) == null)
            {
                errors.Add(new OperationError("id", "Report Template not found."));
                return errors;
            }

            // The content must parse as XML; parsing alone does not prove it will work as a report
            // template.
            if (template != null && template.Length > 0)
            {
                //Check if it is valid xml and will maybe be a valid template
                try
                {
                    using (var templateStream = new MemoryStream(template))
                    {
                        var xmlDoc = new XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // named in the uploaded content.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(templateStream);
                    }
                }
                catch (XmlException ex)
                {

                    // Only XmlException is turned into a validation error; any other exception
                    // from loading propagates to the caller.
                    Log.Warn("Invalid report template uploaded", ex);
                    errors.Add(new OperationError("template", "Invalid report template."));
                }
            };

            return errors;
        }

        public IOperationResult<ReportTemplateDto> SaveReportTemplate(Guid? id, string name, byte[] template)
        {
            var errors = CanSave(id, name, template);
            if (errors.Any())
                return OperationResult<ReportTemplateDto>.Error(OperationStatus.ValidationError, new[] { errors[0] });

            ReportTemplate savedTemplate;

            if (!id.HasValue)
            {
                savedTemplate = reportTemplateRepository.Create(name);
            }
            else
            {
                savedTemplate = reportTemplateRepository.Update(id.Value, name);
            }

            var savedTemplateDto = Map(savedTemplate);
            // The file is written only when new bytes were sent, so an update without a template
            // keeps the old file; if the repository returned null, nothing is written and Ok
            // carries null.
            if (savedTemplateDto != null && template != null && template.Length > 0)
            {
                UpdateReportTemplate(savedTemplate.Id, template);
            }

            return OperationResult<ReportTemplateDto>.Ok(savedTemplateDto);

        }

        private void UpdateReportTemplate(Guid reportTemplateId, byte[] template)
        {
            var reportTemplateFilePath = applicationSettings.GetAssessmentReportTemplateFilename(reportTemplateId);
            // WriteAllBytes replaces any existing file at the derived path.
            fileSystem.File.WriteAllBytes(reportTemplateFilePath, template);
        }

        private IReadOnlyList<OperationError> CanDelete(Guid id)
        {
            var errors = new List<OperationError>();

            if (id == StandardReportTemplateId)
            {
                errors.Add(new OperationError("id", "Standard report template cannot be deleted."));
                return errors;
            }

            // A template referenced by any assessment type version cannot be deleted, whatever the
            // number of references.
            var count = assessmentRepository.GetAssessmentTypeVersionsByReportTemplate(id).Count;
            if (count > 0)
            {
                errors.Add(new OperationError("id", "Report template is in use."));
                return errors;
            }

            return errors;
        }

        public IOperationResult DeleteReportTemplate(Guid id)
        {
            var errors = CanDelete(id);
            if (errors.Any())
                return OperationResult.Error(OperationStatus.ValidationError, new[] { errors[0] });

            // The record is removed before the file, so a failure deleting the file leaves the
            // record already gone.
            reportTemplateRepository.Delete(id);
            fileSystem.File.Delete(applicationSettings.GetAssessmentReportTemplateFilename(id));

            return OperationResult.Ok();
        }

    }

}
