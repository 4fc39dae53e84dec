/*
 * Builds AssessmentTypeVersionId keys, each pairing an assessment type id with its definition
 * version, from three kinds of source object, and picks the assessment type versions that belong
 * in a clinical export. Each builder throws ArgumentNullException for a null source. The DTO and
 * note builders also throw InvalidOperationException when their nullable id is unset.
 */
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.AssessmentType;
using Silhouette.Api.ClinicalExport;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Integration;

namespace Silhouette.Api
{
  public static class AssessmentTypeVersionIdExtensions
  {
    public static AssessmentTypeVersionId GetAssessmentTypeVersionId(this AssessmentTypeDto dto)
    {
      if (dto == null)
      {
        throw new ArgumentNullException(nameof(dto));
      }

      if (!dto.Id.HasValue)
      {
        throw new InvalidOperationException("Must have an id");
      }
      return new AssessmentTypeVersionId(dto.Id.Value, dto.DefinitionVersion);
    }

    public static AssessmentTypeVersionId GetAssessmentTypeVersionId(this INoteCollectionDto dto)
    {
      if (dto == null)
      {
        throw new ArgumentNullException(nameof(dto));
      }

      // Unlike the other two builders, this one does no id check; it only rejects a null dto.
      return new AssessmentTypeVersionId(dto.AssessmentTypeId, dto.DefinitionVersion);
    }

    public static AssessmentTypeVersionId GetAssessmentTypeVersionId(this IntegrationPatientNote note)
    {
      if (note == null)
      {
        throw new ArgumentNullException(nameof(note));
      }

      if (!note.AssessmentTypeId.HasValue)
      {
        throw new InvalidOperationException("AssessmentTypeId must have a value");
      }

      return new AssessmentTypeVersionId(note.AssessmentTypeId.Value, note.DefinitionVersion);
    }

    public static IReadOnlyList<AssessmentTypeVersion> GetClinicalExportTypes(
      this IEnumerable<AssessmentTypeVersion> assessmentTypeVersions)
    {
      // Keeps assessment types and status changes and drops every other type. The rest are sorted
      // with AssessmentTypeClinicalExportComparer, and ToList fixes that order in the returned
      // list.
      return assessmentTypeVersions
        .Where(type => type.AssessmentTypeType.IsAssessment() || type.AssessmentTypeType == Silhouette.DataAccess.Domain.AssessmentType.Type.StatusChange)
        .OrderBy(x => x, new AssessmentTypeClinicalExportComparer())
        .ToList();
    }
  }
}
