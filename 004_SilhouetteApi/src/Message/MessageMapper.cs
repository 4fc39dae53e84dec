/*
 * Builds the API view of a message from its domain record, its attribute rows and the related
 * assessment and wound records. The message's assessment type version data drives both the
 * definition version and the lookup that turns each attribute into a note. A readable reference
 * description is assembled from the linked assessment and its wound, if any. Missing linked
 * records raise ApplicationException rather than yielding a partial DTO.
 */
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Message
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public class MessageMapper : IMessageMapper
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IWoundRepository woundRepository;

        /// <summary>
        /// Create a new instance of the MessageMapper class
        /// </summary>
        public MessageMapper(IAssessmentTypeDataLoader assessmentTypeDataLoader, IAssessmentRepository assessmentRepository, IWoundRepository woundRepository)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
        }

        /// <summary>
        /// Map a domain model to a Message DTO representation
        /// </summary>
        /// <param name="message">The domain model to map</param>
        public MessageDto ToDto(Silhouette.DataAccess.Domain.Message message, List<MessageAttribute> messageAttributes = null)
        {
            // Loaded first because it supplies both the attribute types used to build notes and
            // the DefinitionVersion set on the result.
            var messageAssessmentTypeData = assessmentTypeDataLoader.Get(message.AssessmentTypeVersionId);

            var notes = Array.Empty<Silhouette.Api.Note.NoteDto>();
            if(messageAttributes != null)
            {
                notes = messageAttributes
                .Select(note =>
                {
                    // An attribute whose type is not part of this assessment type version yields
                    // null here and is filtered out below, so such attributes are dropped rather
                    // than failing the mapping.
                    if (!messageAssessmentTypeData.TryGetAttributeType(note.attributeTypeFk, out var attributeType))
                    {
                        return null;
                    }

                    return Silhouette.Api.Note.NoteService.Map(note, attributeType.Row, AssessmentType.Type.Message);
                })
                .Where(noteDto => noteDto != null)
                .ToArray();
            }

            // Stays empty when the message has no assessment or the assessment is deleted. For
            // example, a type named Braden with wound W1 on Heel gives "Braden for W1 (Heel)".
            string referenceDescription = string.Empty;
            if(message.AssessmentId != null)
            {
                // The second argument is passed as true. A null result is treated as a broken link
                // and aborts the whole mapping with an exception.
                var assessment = assessmentRepository.Get(message.AssessmentId.Value, true);
                if (assessment == null)
                {
                    throw new ApplicationException($"Unable to find the assessment '{message.AssessmentId}'");
                }
                
                if(!assessment.IsDeleted)
                {
                    var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessment.AssessmentTypeVersionId);
                    referenceDescription += assessmentTypeVersion.Name;

                    if(assessment.HasWound)
                    {
                        var wound = woundRepository.Get(assessment.WoundFk, true);
                        if (wound == null)
                        {
                            throw new ApplicationException($"Unable to find the wound '{assessment.WoundFk}'");
                        }

                        // A deleted wound leaves only the assessment type name in the description.
                        if(!wound.IsDeleted)
                        {
                            referenceDescription += $" for {wound.LabelWithPrefix} ({wound.AnatomicalSiteDisplayText})";
                        }
                    }
                }
            }


            return new MessageDto
            {
                Id = message.Id,
                DefinitionVersion = messageAssessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
                MessageId = message.MessageId,
                Created = message.Created,
                ReferenceId = message.AssessmentId,
                ReferenceDescription = referenceDescription,
                Summary = message.Summary,
                Status = message.Status,
                Notes = notes
            };

        }


    }
}
