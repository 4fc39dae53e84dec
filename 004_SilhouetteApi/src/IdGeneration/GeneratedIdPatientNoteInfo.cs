/*
 * Generated id extended with patient and note identifiers. The attribute type id and generated id
 * are copied from the supplied dto, so a null dto throws NullReferenceException in the
 * constructor.
 */
using System;

namespace Silhouette.Api.IdGeneration
{
    public class GeneratedIdPatientNoteInfo : GeneratedIdDto
    {
        public Guid PatientId { get; }

        public Guid PatientNoteId { get; }

        /// <summary>
        /// Held separately from the inherited AttributeTypeId, and the constructor does not relate
        /// the two.
        /// </summary>
        public Guid AttributeTypeKey { get; }

        public string PatientDomainId { get; }

        public GeneratedIdPatientNoteInfo(
            GeneratedIdDto generatedIdDto,
            Guid patientId,
            Guid patientNoteId,
            Guid attributeTypeKey,
            string patientDomainId)
            : base(generatedIdDto.AttributeTypeId, generatedIdDto.GeneratedId)
        {
            this.PatientId = patientId;
            this.AttributeTypeKey = attributeTypeKey;
            this.PatientNoteId = patientNoteId;
            this.PatientDomainId = patientDomainId;
        }
    }
}
