using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Silhouette.Api.Patient.Dtos
{
    /// <summary>
    /// Root of the patient export, serialized as a data-contract collection.
    /// </summary>
    [CollectionDataContract]
    public class PatientDataDto
    {
        [DataMember]
        public List<PatientExportDto> Patients { get; set; }
    }
}
