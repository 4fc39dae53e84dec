/*
 * The kinds of resource passed to IAuthorizationService.HasAccessToResource together with a
 * resource id.
 */
namespace Silhouette.Api.Authorization;

public enum ResourceType
{
    /// <summary>
    /// Members have no explicit values, so Patient is 0 and each member after it is one higher.
    /// </summary>
    Patient,
    Wound,
    WoundState,
    Assessment,
    Encounter,
    Order,
    Image,
    ProgressNote,
    ClinicalUnit,
    StaffUser,
    ImageSet,
    Mobile2DImageData,
    Message,
    RolePriorityEncounterNotesTab,
    RolePriorityEncounterVideoCalling
}
