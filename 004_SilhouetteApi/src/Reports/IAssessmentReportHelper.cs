/*
 * Lookups of a single attribute value as a string, one each for patient, wound, wound state,
 * encounter and order. They follow the Try pattern: a bool result plus an out value.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Reports
{
    public interface IAssessmentReportHelper
    {
        bool TryGetPatientAttribute(Guid patientId, Guid attributeTypekey, out string value);
        bool TryGetWoundAttribute(Guid assessmentId, Guid attributeId, out string value);
        bool TryGetWoundStateAttribute(Guid woundId, Guid assessmentId, AttributeType attributeType, out string value);
        bool TryGetEncounterAttribute(Guid encounterId, Guid attributeTypeId, out string value);
        bool TryGetOrderAttribute(Guid orderId, Guid attributeTypeId, out string value);
    }
}
