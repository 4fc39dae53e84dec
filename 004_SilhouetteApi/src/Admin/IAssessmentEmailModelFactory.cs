/*
 * Builds an assessment email model for a type version, optionally for a given assessment and
 * patient.
 */
using System;
using Silhouette.Email.Template.Models;

namespace Silhouette.Api.Admin;

public interface IAssessmentEmailModelFactory
{
    Silhouette.Email.Template.Models.Assessment Create(Guid assessmentTypeVersionId, Guid? assessmentId = null, Guid? patientId = null);
}
