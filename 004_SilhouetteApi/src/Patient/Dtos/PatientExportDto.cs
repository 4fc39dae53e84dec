/*
 * One patient's export record, serialized as a data contract: its wounds, assessments, images, and
 * note arrays grouped in a dictionary keyed by Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Note;
using Silhouette.Api.Wound.Dto;

namespace Silhouette.Api.Patient.Dtos
{
    [DataContract]
    public class PatientExportDto
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public WoundCreateDto[] Wounds { get; set; }

        [DataMember]
        public AssessmentDto[] Assessments { get; set; }

        [DataMember]
        public ImageDto[] Images { get; set; }

        [DataMember]
        public Dictionary<Guid, NoteDto[]> Notes { get; set; }
    }
}
