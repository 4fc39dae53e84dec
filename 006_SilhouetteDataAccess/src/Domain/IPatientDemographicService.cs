/*
 * Declares name lookups for a patient, plus attribute-type visibility and labels, each asked with
 * or without a patient.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    public interface IPatientDemographicService
    {
        string GetName(Patient patient);
        /// <summary>
        /// The result type is declared inside PatientDemographicService.
        /// </summary>
        PatientDemographicService.NameParts GetNameParts(Patient patient);
        bool IsAttributeTypeVisible(Patient patient, Guid attributeTypeKey);
        bool IsAttributeTypeVisible(Guid attributeTypeKey);
        string GetAttributeLabel(Guid attributeTypeKey);
        string GetAttributeLabel(Patient patient, Guid attributeTypeKey);
    }
}
