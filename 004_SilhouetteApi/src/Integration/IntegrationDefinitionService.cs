/*
 * Builds a zip archive of serialized integration model definitions, one file for each non-draft
 * version of each model. GetAssessmentDefinitions writes entries in a fixed order: orders,
 * encounters, messages, patients, the single merge-patients definition, then one folder per
 * assessment or analytic assessment type. Each entry is a model built by IIntegrationModelFactory,
 * serialized and encoded as UTF-16 bytes. The folderNames list is instance state that is reset at
 * the start of each call, so assessment folder names stay unique within one archive.
 */
using log4net;
using System.IO.Abstractions;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Silhouette.Api.DataArchive;

namespace Silhouette.Api.Integration;

using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;
public class IntegrationDefinitionService : IIntegrationDefinitionService
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationDefinitionService));
    /// <summary>
    /// Sanitized names are cut to this many characters; a uniqueness suffix is added after the cut,
    /// so a folder name can exceed it.
    /// </summary>
    private const int MaxNameLength = 50;

    private readonly IAssessmentRepository assessmentRepository;
    private readonly IIntegrationModelFactory integrationModelFactory;
    /// <summary>
    /// Folder names already used in the archive being built; GenerateUniqueFolderName reads and
    /// extends this list.
    /// </summary>
    private readonly List<string> folderNames = [];

    public IntegrationDefinitionService(IAssessmentRepository assessmentRepository, IIntegrationModelFactory integrationModelFactory)
    {
        this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
        this.integrationModelFactory = integrationModelFactory ?? throw new ArgumentNullException(nameof(integrationModelFactory));
    }

    /// <summary>
    /// A null output throws before the try block, so the caller sees the exception. Any failure
    /// while building the archive is logged and returned as an error result instead.
    /// </summary>
    public IOperationResult GetAssessmentDefinitions(Stream output)
    {
        if (output == null)
        {
            throw new ArgumentNullException(nameof(output));
        }

        try
        {
            folderNames.Clear();
            // leaveOpen is true so the caller's stream survives disposal of the archive. Disposal
            // also finishes the zip, so the stream only holds a complete archive after this block
            // ends.
            using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                AddOrderDefinitions(archive);
                AddEncounterDefinitions(archive);
                AddMessageDefinitions(archive);
                AddPatientDefinitions(archive);
                AddMergePatientDefinitions(archive);
                AddAssessmentDefinitions(archive);
            }

            return OperationResult.Ok();
        }
        catch (Exception e)
        {
            Log.Error("Error generating integration definitions", e);
            return OperationResult.Error(OperationStatus.Error);
        }
    }

    private void AddAssessmentDefinitions(ZipArchive archive)
    {
        var assessmentTypes = assessmentRepository.GetAssessmentTypes()
            .Where(at => at.AssessmentTypeType == AssessmentType.Type.Assessment || 
                         at.AssessmentTypeType == AssessmentType.Type.Analytic)
            .ToList();

        // Each assessment type gets its own folder, named from its latest version.
        foreach (var assessmentType in assessmentTypes)
        {
            this.AddAssessmentDefinitionsForAssessmentType(archive, assessmentType.Id);
        }
    }

    /// <summary>
    /// Versions arrive in ascending DefinitionVersion order, so Last() is the newest. A type with
    /// no published versions gets no folder and reserves no name. Every version's file goes into
    /// the folder named after the newest version, but each file uses its own version's name.
    /// Example: version 1 "Wound Check" and version 2 "Wound Review" produce folder "WoundReview"
    /// holding Integration_WoundCheck_1.xml and Integration_WoundReview_2.xml, with whitespace
    /// stripped and any invalid characters replaced.
    /// </summary>
    private void AddAssessmentDefinitionsForAssessmentType(ZipArchive archive, Guid assessmentTypeId)
    {
        var versions = GetVersionsForAssessmentType(assessmentTypeId);
        if (!versions.Any())
        {
            return;
        }
        
        var finalVersion = versions.Last();
        var folderName = GenerateUniqueFolderName(finalVersion.Name);
        
        foreach (var assessmentTypeVersion in versions)
        {
            var fileName = FormatAssessmentFileName(folderName, assessmentTypeVersion.Name, assessmentTypeVersion.DefinitionVersion);
            var model = integrationModelFactory.CreateAssessment(assessmentTypeVersion);
            AddModelDefinitionToArchive(archive, model, fileName);
        }
    }

    /// <summary>
    /// The name is sanitized first, then numbered suffixes are tried until one is unused. Example:
    /// two types both named "Pain Score" give "PainScore" and then "PainScore_1"; a third gives
    /// "PainScore_2".
    /// </summary>
    private string GenerateUniqueFolderName(string baseName)
    {
        baseName = SanitizeName(baseName);
        var fullName = baseName;
        var count = 1;
        while (folderNames.Contains(fullName))
        {
            fullName = $"{baseName}_{count++}";
        }

        folderNames.Add(fullName);
        return fullName;
    }

    private void AddPatientDefinitions(ZipArchive archive)
    {
        // Patient definitions are versioned by the patient details assessment type, one file per
        // published DefinitionVersion.
        var versions = GetVersionsForAssessmentType(PatientDetailsIds.DetailsAssessmentTypeId);

        foreach (var assessmentTypeVersion in versions)
        {
            var definitionFileName = GetDefinitionFileName(IntegrationType.Patient, assessmentTypeVersion.DefinitionVersion);
            var model = integrationModelFactory.CreatePatient(assessmentTypeVersion.DefinitionVersion);
            AddModelDefinitionToArchive(archive, model, definitionFileName);
        }
    }

    /// <summary>
    /// Merge-patients has no versions to look up, so it always writes a single file with version 1:
    /// Integration_MergePatients_1.xml.
    /// </summary>
    private void AddMergePatientDefinitions(ZipArchive archive)
    {
        var definitionFileName = GetDefinitionFileName(IntegrationType.MergePatients, 1);

        var model = integrationModelFactory.CreateMergePatients();
        AddModelDefinitionToArchive(archive, model, definitionFileName);
    }

    private void AddEncounterDefinitions(ZipArchive archive)
    {
        var versions = GetVersionsForAssessmentType(DataAccessConstants.EncounterAssessmentTypeId);

        foreach (var assessmentTypeVersion in versions)
        {
            var definitionFileName = GetDefinitionFileName(IntegrationType.Encounter, assessmentTypeVersion.DefinitionVersion);
            var model = integrationModelFactory.CreateEncounter(assessmentTypeVersion.DefinitionVersion);
            AddModelDefinitionToArchive(archive, model, definitionFileName);
        }
    }

    private void AddOrderDefinitions(ZipArchive archive)
    {
        var versions = GetVersionsForAssessmentType(DataAccessConstants.OrderAssessmentTypeId);

        foreach (var assessmentTypeVersion in versions)
        {
            var definitionFileName = GetDefinitionFileName(IntegrationType.Order, assessmentTypeVersion.DefinitionVersion);
            var model = integrationModelFactory.CreateOrder(assessmentTypeVersion.DefinitionVersion);
            AddModelDefinitionToArchive(archive, model, definitionFileName);
        }
    }

    private void AddMessageDefinitions(ZipArchive archive)
    {
        var versions = GetVersionsForAssessmentType(DataAccessConstants.MessageAssessmentTypeId);

        foreach (var assessmentTypeVersion in versions)
        {
            var definitionFileName = GetDefinitionFileName(IntegrationType.Message, assessmentTypeVersion.DefinitionVersion);
            var model = integrationModelFactory.CreateMessage(assessmentTypeVersion.DefinitionVersion);
            AddModelDefinitionToArchive(archive, model, definitionFileName);
        }
    }

    /// <summary>
    /// In create mode a zip archive allows only one open entry stream at a time, so the using block
    /// must close each entry before the next is created.
    /// </summary>
    private void AddModelDefinitionToArchive<T>(ZipArchive archive, T model, string fileName) where T: IntegrationModelBase
    {
        var contents = Serialise(model);
        var entry = archive.CreateEntry(fileName);

        using (Stream writer = entry.Open())
        {
            writer.Write(contents, 0, contents.Length);
        }
    }

    /// <summary>
    /// Encoding.Unicode is UTF-16 little-endian, and GetBytes adds no byte-order mark, so the files
    /// carry bare UTF-16 bytes.
    /// </summary>
    private byte[] Serialise<T>(T model) where T : IntegrationModelBase
    {
        var content = model.Serialize<T>();
        return Encoding.Unicode.GetBytes(content);
    }

    /// <summary>
    /// Drafts are excluded, and sorting by DefinitionVersion makes callers write files in version
    /// order and lets Last() pick the newest.
    /// </summary>
    private IReadOnlyList<AssessmentTypeVersion> GetVersionsForAssessmentType(Guid assessmentTypeId)
    {
        return assessmentRepository
            .GetAssessmentTypeVersions(assessmentTypeId)
            .Where(atv => !atv.IsDraft())
            .OrderBy(atv => atv.DefinitionVersion)
            .ToList();
    }

    /// <summary>
    /// Only the fixed-name model types are mapped here; Assessment, or any other value, throws
    /// ArgumentOutOfRangeException. Assessment files are named through FormatAssessmentFileName
    /// instead.
    /// </summary>
    private static string GetDefinitionFileName(IntegrationType integrationType, int definitionVersion)
    {
        string fileName;
        switch (integrationType)
        {
            case IntegrationType.Patient:
                fileName = FormatFileName("Integration_Patient", definitionVersion);
                break;
            case IntegrationType.Encounter:
                fileName = FormatFileName("Integration_Encounter", definitionVersion);
                break;
            case IntegrationType.Order:
                fileName = FormatFileName("Integration_Order", definitionVersion);
                break;
            case IntegrationType.Message:
                fileName = FormatFileName("Integration_Message", definitionVersion);
                break;
            case IntegrationType.MergePatients:
                fileName = FormatFileName("Integration_MergePatients", definitionVersion);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(integrationType), integrationType, null);
        }

        return fileName;
    }

    /// <summary>
    /// Example: "Integration_Order" with version 3 gives "Integration_Order_3.xml".
    /// </summary>
    private static string FormatFileName(string name, int definitionVersion)
    {
        return $"{name}_{definitionVersion}.xml";
    }

    /// <summary>
    /// The forward slash places the entry inside a folder in the zip. Example: folder "PainScore",
    /// name "Pain Score", version 2 gives "PainScore/Integration_PainScore_2.xml".
    /// </summary>
    private static string FormatAssessmentFileName(string folderName, string assessmentTypeName, int definitionVersion)
    {
        assessmentTypeName = SanitizeName(assessmentTypeName);

        return FormatFileName(folderName + "/Integration_" + assessmentTypeName, definitionVersion);
    }
    
    /// <summary>
    /// Every run of whitespace is removed, not replaced, then invalid characters are handled by the
    /// shared archive utility. Truncation comes last, so the 50-character limit applies to the
    /// final text.
    /// </summary>
    private static string SanitizeName(string name)
    {
        name = Regex.Replace(name, @"\s+", string.Empty);
        name = DataArchiveTaskUtil.ReplaceInvalidCharacters(name);

        if (name.Length > MaxNameLength)
        {
            name = name.Substring(0, MaxNameLength);
        }

        return name;
    }
}
