using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 1591
using Dapper;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using System.Threading.Tasks;
using Silhouette.Shared;
using Silhouette.Utilities;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Wound getters mostly take includeDeleted, but GetAll and GetByPatient do not.
    /// </summary>
    public interface IWoundRepository
    {
        /// <summary>
        /// Returns every wound with no paging and no includeDeleted flag.
        /// </summary>
        List<Wound> GetAll();

        /// <summary>
        /// Get a wound by ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="includeDeleted">If true the method will return a wound that has been marked as deleted, otherwise it will return null</param>
        Wound Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Create the location of a wound
        /// </summary>
        Wound Create(Guid patientId, Guid anatomyId, string auxText, ZonedDateTime woundCreationDate, Guid woundId);

        /// <summary>
        /// Changes the location of a wound to the newly specified anatomy lookup
        /// </summary>
        /// <param name="id"></param>
        /// <param name="anatomyId"></param>
        /// <param name="auxText"></param>
        Wound Update(Guid id, Guid anatomyId, string auxText);

        /// <summary>
        /// Get all locations associated with a patient
        /// </summary>
        /// <param name="patientId"></param>
        List<Wound> GetByPatient(Guid patientId);

        /// <summary>
        /// returns the status of a requested wound
        /// </summary>
        DomainObjectStatus GetObjectStatus(Guid id);

        /// <summary>
        /// Marks a wound as deleted.
        /// </summary>
        /// <param name="woundId"></param>
        /// <param name="auditLogActionId"></param>
        Task Delete(Guid woundId, Guid auditLogActionId);

        /// <summary>
        /// Return the latest WoundState object for a wound. This is the wound state with the most recent date,
        /// not the created date!!!
        /// </summary>
        /// <param name="woundId">The wound we're wanting the last state for</param>
        /// <returns>The wound with the wound state that has the most recent date</returns>
        WoundState GetCurrentWoundStateForWound(Guid woundId);

        /// <summary>
        /// Get all states for the wound specified. May return an empty list, but will not return null.
        /// </summary>
        ///<param name="woundId">The ID of the wound to gather the states for</param>
        /// <param name="seriesId">The ID of the series of wound states (and wound state attributes) required</param>
        /// <param name="includeDeleted">If true, the list of wound states will include those that are marked as deleted, otherwise they will be excluded.</param>
        List<WoundState> GetWoundStates(Guid woundId, Guid? seriesId = null, bool includeDeleted = false);

        /// <summary>
        /// Create a wound state for a wound with the specified label and date for the age attribute
        /// </summary>
        /// <param name="woundId">The ID of the wound to associate with the wound state</param>
        /// <param name="attributeLookupId">The ID of the attribute the state should be associated with</param>
        /// <param name="date">the assessment date of the wound state, may supply an empty date</param>
        /// <param name="assessmentTypeVersionId">The Assessment type the wound state is associated with</param>
        /// <param name="seriesId"> ID of the wound state series, series track a review through the course of care. This will be blank for the initial assessment </param>
        WoundState CreateWoundState(Guid woundId, Guid attributeLookupId, ZonedDateTime date, Guid assessmentTypeVersionId, Guid? seriesId = null);

        /// <summary>
        /// Get all WoundStateAttributes for the specified WoundState, if none exist then NOT NULL empty
        /// list will be returned
        /// </summary>
        /// <param name="woundStateId">ID of wound state, dictates which attributes returned</param>
        List<WoundStateAttribute> GetWoundStateAttributes(Guid woundStateId);

        /// <summary>
        /// Create a wound state attribute for a wound state
        /// </summary>
        /// <param name="attributeTypeId">ID of attributeType, which details the type of input required</param>
        /// <param name="woundStateId">ID of wound state, dictate which wound state the attribute is associated with</param>
        /// <param name="value">specific value for the attribute as specified for the patient</param>
        WoundStateAttribute CreateWoundStateAttribute(Guid attributeTypeId, Guid woundStateId, string value);

        /// <summary>
        /// Update a wound state attribute for a wound state
        /// </summary>
        /// <param name="woundStateAttributeId">ID of the woundStateAttribute to be updated</param>
        /// <param name="value">updated value for the attribute as specified for the patient</param>
        WoundStateAttribute UpdateWoundStateAttribute(Guid woundStateAttributeId, string value);

        /// <summary>
        /// Delete a wound state attribute for a wound state
        /// </summary>
        /// <param name="woundStateAttributeId">ID of the woundStateAttribute to be deleted</param>
        void DeleteWoundStateAttribute(Guid woundStateAttributeId);

        /// <summary>
        /// Deletes the wound and all associated states and attributes from the database
        /// </summary>
        /// <param name="woundId">ID of wound to be deleted</param>
        void DeleteWoundAndStates(Guid woundId);

        /// <summary>
        /// Deletes the associated wound states and attributes for the specified wound
        /// </summary>
        /// <param name="woundId">ID of wound of the wound states and attributes to be deleted</param>
        void DeleteWoundStatesAndAttributes(Guid woundId);

        /// <summary>
        /// Updates an attribute lookup on a wound state
        /// </summary>
        /// <param name="woundStateId"></param>
        /// <param name="attributeLookupId"></param>
        void UpdateWoundState(Guid woundStateId, Guid attributeLookupId);

        /// <summary>
        /// Get a wound state by ID
        /// </summary>
        /// <param name="woundStateId">id of wound state to find</param>
        /// <param name="includeDeleted">If true the method will return a wound state that has been marked as deleted, otherwise it will return null</param>
        WoundState GetWoundState(Guid woundStateId, bool includeDeleted = false);

        /// <summary>
        /// Gets the wound states associated with the specified patient
        /// </summary>
        /// <param name="patientId">Id of patient to retrieve states for</param>
        /// <param name="includeDeleted">If true the method will return wound states that have been marked as deleted, otherwise it will exclude them.</param>
        List<WoundState> GetWoundStatesForPatient(Guid patientId, bool includeDeleted = false);

        /// <summary>
        /// Physically deletes the wound state and creates an audit log for the physical deletion.
        /// </summary>
        Task DeleteWoundState(Guid woundStateId, Guid auditLogActionId);

        /// <summary>
        /// Gets the first WoundState for the wound which is the state at the date the wound was created
        /// </summary>
        /// <param name="woundId">The wound id to find the first wound state of</param>
        WoundState GetInitialWoundStateForWound(Guid woundId);

        /// <summary>
        /// Returns every wound graph with no paging or filter.
        /// </summary>
        List<WoundGraph> GetAllWoundGraphs();

        /// <summary>
        /// Updates the created date of the wound.
        /// </summary>
        void UpdateBaselineDate(Guid woundId, ZonedDateTime newDate);
    }
}
