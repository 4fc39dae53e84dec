/*
 * Resolves the owning Patient from ten kinds of record id: wound, wound state, assessment,
 * encounter, order, image, image set, progress note, mobile 2D image data and message.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAuthorizationRepository
    {
        Patient GetPatientByWound(Guid woundId);

        Patient GetPatientByWoundState(Guid woundStateId);

        Patient GetPatientByAssessment(Guid assessmentId);

        Patient GetPatientByEncounter(Guid encounterId);

        Patient GetPatientByOrder(Guid orderId);

        Patient GetPatientByImage(Guid imageId);

        Patient GetPatientByImageSet(Guid imageSetId);

        Patient GetPatientByProgressNote(Guid progressNoteId);

        Patient GetPatientByMobile2DImageData(Guid imageDataId);

        Patient GetPatientByMessage(Guid messageId);
    }
}
