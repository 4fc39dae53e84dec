using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Silhouette.Api.Patient.Dtos
{
    /// <summary>
    /// Root of the patient export, serialized as a data contract.
    /// </summary>
    [DataContract]
    public class PatientDataDto
    {
        [DataMember]
        public List<PatientExportDto> Patients { get; set; }
    }
}
