/*
 * Turns a patient into attribute rows attached to a patient note; the implementation reads the
 * note's assessment type version.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.AttributeData
{
    public interface IPatientToPatientAttributeMapper
    {
        IReadOnlyCollection<PatientAttribute_rowdata> MapPatientToAttributes(Patient patient, PatientNote patientNote);
    }
}
