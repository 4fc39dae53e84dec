namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;

    using NodaTime;
    using Silhouette.DataAccess.DataTypes;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// The wound repository.
    /// </summary>
    public class WoundRepository : IWoundRepository
    {
        private readonly IWoundLabeler woundLabeler;

        /// <summary>
        /// Initializes a new instance of the <see cref="WoundRepository"/> class.
        /// </summary>
        /// <param name="woundLabeler">
        /// The wound Labeler.
        /// </param>
        public WoundRepository(IWoundLabeler woundLabeler)
        {
            // Null is not checked here; a missing labeler only shows up when Create runs.
            this.woundLabeler = woundLabeler;
        }

        /// <summary>
        /// Gets all active (not deleted) Wounds in the database.
        /// </summary>
        /// <returns>
        /// A list of wounds.
        /// </returns>
        public List<Wound> GetAll()
        {
            return Wound.SelectAll();
        }

        /// <summary>
        /// Gets the wound for the associated <see cref="Guid"/> 
        /// </summary>
        /// <param name="id">
        /// The id of the wound.
        /// </param>
        /// <param name="includeDeleted">false to excludes deleted records, otherwise true.</param>
        /// <returns>The wound. Null if no wound is found.</returns>
        public Wound Get(Guid id, bool includeDeleted = false)
        {
            // Guid.Empty is rejected before any lookup; an unknown id returns null.
            if (id == Guid.Empty)
            {
                throw new ArgumentException("A wound ID is required");
            }

            return Wound.Load(id, includeDeleted);
        }

        /// <summary>
        /// Creates a new wound for the specified patient.
        /// </summary>
        /// <param name="patientId">
        /// The ID of the patient for whom to create the wound
        /// </param>
        /// <param name="anatomyId">
        /// The ID of the anatomy for which to create the wound
        /// </param>
        /// <param name="auxText">
        /// Wound location notes (comments)
        /// </param>
        /// <param name="woundCreationDate">
        /// The wound creation date.
        /// </param>
        /// <param name="woundId">
        /// The ID to create the wound with
        /// </param>
        /// <returns>The newly created wound</returns>
        public Wound Create(
            Guid patientId,
            Guid anatomyId,
            string auxText,
            ZonedDateTime woundCreationDate,
            Guid woundId)
        {
            // The caller supplies the wound id, so the same id is used to reload the wound
            // afterwards.
            var wound = Wound.CreateNew(woundId, patientId, anatomyId, auxText, woundCreationDate);

            // The labeler sets the wound index before the first save, so the wound is never stored
            // without one.
            wound.SetWoundIndexAndSave(this.woundLabeler);

            // The wound is reloaded to return the stored state, excluding deleted rows.
            return this.Get(woundId, false);
        }

        /// <summary>
        /// Gets the wound for the specified patient.
        /// </summary>
        /// <param name="patientId">
        /// Identifier for the patient for whom to retrieve the wounds.
        /// </param>
        /// <returns>
        /// The wounds associated with the specified patient
        /// </returns>
        public List<Wound> GetByPatient(Guid patientId)
        {
            return Wound.SelectByPatient(patientId);
        }

        /// <summary>
        /// Gets the object status for the specified wound 
        /// </summary>
        /// <param name="id">
        /// The ID of the wound
        /// </param>
        /// <returns>
        /// The <see cref="DomainObjectStatus"/> status for the specified wound
        /// </returns>
        public DomainObjectStatus GetObjectStatus(Guid id)
        {
            return Database.Instance.Wound.GetObjectStatus(id);
        }

        /// <summary>
        /// Update the data of a wound
        /// </summary>
        /// <param name="id">
        /// The ID of the wound to update
        /// </param>
        /// <param name="anatomyId">
        /// The ID of the anatomy for which to create the wound
        /// </param>
        /// <param name="auxText">
        /// Wound location notes (comments)
        /// </param>
        /// <returns>
        /// The updated wound
        /// </returns>
        public Wound Update(Guid id, Guid anatomyId, string auxText)
        {
            // Deleted wounds are excluded, so updating a soft-deleted wound throws.
            var wound = this.Get(id, false);
            if (wound == null)
            {
                throw new InvalidOperationException("The wound to update can not be null.");
            }

            wound.Row.anatomyFk = anatomyId;
            wound.Row.auxText = auxText;

            // Save runs only when a field actually changed, which avoids a write when the same
            // values are posted again.
            if (wound.IsDirty)
            {
                wound.Save();
            }

            return this.Get(id);
        }

        /// <summary>
        /// Deletes a wound
        /// </summary>
        /// <param name="woundId">
        /// Identifier for the wound to delete.
        /// </param>
        /// <param name="auditLogActionId">
        /// The ID of the audit log action associated with this operation
        /// </param>
        /// <returns>
        /// The <see cref="Task"/> to delete the specified wound
        /// </returns>
        public async Task Delete(Guid woundId, Guid auditLogActionId)
        {
            // Deleted rows are loaded too, so a repeat delete is told apart from an unknown id.
            var wound = this.Get(woundId, true);

            if (wound == null)
            {
                throw new InvalidOperationException($"Unknown wound id '{woundId}'");
            }

            // Deleting an already-deleted wound returns quietly, so the call can safely be
            // repeated.
            if (wound.IsDeleted)
            {
                return;
            }

            using (var command = new System.Data.SqlClient.SqlCommand())
            {
                command.CommandText = "sp_deleteWound";
                // The timeout is raised to 120 seconds because the procedure deletes the wound
                // together with its audit entry under the action id.
                command.CommandTimeout = 120;
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                command.AddParameterWithValue(@"@auditLogActionId", DbType.Guid, auditLogActionId);
                await Database.Instance.ExecuteNonQueryAsync(command);
            }
        }

        /// <summary>
        /// Gets the wound state with the latest date of the specified wound
        /// </summary>
        /// <param name="woundId">
        /// The ID of the wound for which to retrieve the latest wound state
        /// </param>
        /// <returns>
        /// The <see cref="WoundState"/> with the latest date
        /// </returns>
        public WoundState GetCurrentWoundStateForWound(Guid woundId)
        {
            return WoundState.SelectLatestForWound(woundId);
        }

        /// <summary>
        /// Gets the states of the specified wound
        /// </summary>
        /// <param name="woundId">
        /// The ID of the wound for which to retrieve the states
        /// </param>
        /// <param name="seriesId">
        /// The ID of the series to retrieve - leave empty for all
        /// </param>
        /// <param name="includeDeleted">false to exclude deleted items</param>
        /// <returns>
        /// A list of <see cref="WoundState"/>
        /// </returns>
        public List<WoundState> GetWoundStates(Guid woundId, Guid? seriesId = null, bool includeDeleted = false)
        {
            // A null series id returns states across all series of the wound.
            return WoundState.SelectByWoundAndSeriesId(woundId, seriesId, includeDeleted);
        }

        /// <summary>
        /// Creates a new wound state for the specified wound
        /// </summary>
        /// <param name="woundId">
        /// The ID of the wound for which to create the state
        /// </param>
        /// <param name="attributeLookupId">
        /// The ID of the attribute for which to create the state
        /// </param>
        /// <param name="date">
        /// Date time stamp for the wound state (assessment)
        /// </param>
        /// <param name="assessmentTypeVersionId">
        /// The ID of the assessment type version for which to create the state
        /// </param>
        /// <param name="seriesId">
        /// The ID of the timeline series with which to associate the state or null to create a new one.
        /// </param>
        /// <returns>
        /// The <see cref="WoundState"/> that was created
        /// </returns>
        public WoundState CreateWoundState(
            Guid woundId,
            Guid attributeLookupId,
            ZonedDateTime date,
            Guid assessmentTypeVersionId,
            Guid? seriesId = null)
        {
            // A null series id is passed through; per the parameter docs a new series is then
            // created.
            var woundState = WoundState.CreateNew(attributeLookupId, woundId, seriesId, date, assessmentTypeVersionId);
            woundState.Save();
            return woundState;
        }

        /// <summary>
        /// Gets the wound state with the earliest date for the specified wound
        /// </summary>
        /// <param name="woundId">
        /// The ID of the wound for which to retrieve the initial wound state
        /// </param>
        /// <returns>
        /// The <see cref="WoundState"/> with the earliest date
        /// </returns>
        public WoundState GetInitialWoundStateForWound(Guid woundId)
        {
            return WoundState.SelectInitialForWound(woundId);
        }

        /// <summary>
        /// Gets all information for every wound graph that exists at the moment.
        /// </summary>
        /// <returns>
        /// A collection of WoundGraph
        /// </returns>
        public List<WoundGraph> GetAllWoundGraphs()
        {
            var woundGraphData = WoundGraph.SelectAllWoundGraph();
            // A null result from the select is passed on as null rather than turned into an empty
            // list.
            return woundGraphData == null ? null : woundGraphData.Select(WoundGraph.Load).ToList();
        }

        /// <summary>
        /// Gets state attributes for the specified wound state
        /// </summary>
        /// <param name="woundStateId">
        /// The ID of the wound state for which to get attributes
        /// </param>
        /// <returns>
        /// The <see cref="WoundStateAttribute"/> associated with the specified wound state
        /// </returns>
        public List<WoundStateAttribute> GetWoundStateAttributes(Guid woundStateId)
        {
            return WoundStateAttribute.SelectByWoundState(woundStateId);
        }

        /// <summary>
        /// Creates a new wound state attribute
        /// </summary>
        /// <param name="attributeTypeId">
        /// The ID of the attribute type for which to create a wound state attribute
        /// </param>
        /// <param name="woundStateId">
        /// The ID of the wound state for which to create a wound state attribute
        /// </param>
        /// <param name="value">
        /// The value of the attribute
        /// </param>
        /// <returns>
        /// The newly created <see cref="WoundStateAttribute"/>
        /// </returns>
        public WoundStateAttribute CreateWoundStateAttribute(
            Guid attributeTypeId,
            Guid woundStateId,
            string value)
        {
            var woundStateAttribute = WoundStateAttribute.CreateNew(attributeTypeId, woundStateId, value);
            woundStateAttribute.Save();
            return woundStateAttribute;
        }

        /// <summary>
        /// Updates the wound state attribute with the value from the argument
        /// </summary>
        /// <param name="woundStateAttributeId">
        /// The ID of the wound state attribute to update
        /// </param>
        /// <param name="value">
        /// The new value of the attribute
        /// </param>
        /// <returns>
        /// The updated <see cref="WoundStateAttribute"/>
        /// </returns>
        public WoundStateAttribute UpdateWoundStateAttribute(Guid woundStateAttributeId, string value)
        {
            // Null and empty values are both refused, so an attribute cannot be cleared through
            // this method.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            var attribute = WoundStateAttribute.Load(woundStateAttributeId);
            if (attribute == null)
            {
                throw new InvalidOperationException($"Unknown wound state attribute Id '{woundStateAttributeId}'");
            }

            attribute.Value = value;
            attribute.Save();
            return attribute;
        }

        /// <summary>
        /// Delete a wound state attribute item
        /// </summary>
        /// <param name="woundStateAttributeId">
        /// The ID of the wound state attribute item to delete
        /// </param>
        public void DeleteWoundStateAttribute(Guid woundStateAttributeId)
        {
            var attribute = WoundStateAttribute.Load(woundStateAttributeId);
            if (attribute == null)
            {
                throw new InvalidOperationException($"Unknown wound state attribute Id '{woundStateAttributeId}'");
            }

            attribute.Delete();
        }

        /// <summary>
        /// Deletes all of the wound state attributes for the specified ID
        /// </summary>
        /// <param name="woundStateId">
        /// The ID of the wound state for which to delete all attributes
        /// </param>
        public void DeleteAllWoundStateAttributes(Guid woundStateId)
        {
            var attributes = WoundStateAttribute.SelectByWoundState(woundStateId);

            // Each attribute is deleted on its own; the method has no transaction, but
            // DeleteWoundAndStates wraps it in one.
            foreach (var attribute in attributes)
            {
                attribute.Delete();
            }
        }

        /// <summary>
        /// Deletes wound and any and all wound states for the specified ID
        /// </summary>
        /// <param name="woundId">
        /// The ID of the wound to delete
        /// </param>
        public void DeleteWoundAndStates(Guid woundId)
        {
            // An unknown or already-deleted wound returns without error.
            var wound = this.Get(woundId);
            if (wound == null)
            {
                return;
            }

            // Attributes, states and the wound are removed together; if anything throws before
            // Commit, disposing the transaction leaves nothing half-deleted.
            using (var transaction = new Framework.DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Children go first so no state or attribute is left pointing at a deleted wound.
                this.DeleteWoundStatesAndAttributes(woundId);
                wound.Delete();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Deletes the wound state attributes and associated wound states for the specified wound
        /// </summary>
        /// <param name="woundId">
        /// The ID of the wound for which to delete the wound state attributes and associated states
        /// </param>
        public void DeleteWoundStatesAndAttributes(Guid woundId)
        {
            // With no series id given, the states of every series of the wound are deleted.
            var states = WoundState.SelectByWoundAndSeriesId(woundId, null);
            foreach (var state in states)
            {
                // A state's attributes are removed before the state itself.
                this.DeleteAllWoundStateAttributes(state.Id);
                state.Delete();
            }
        }

        /// <summary>
        /// Updates the wound state with the attribute lookup from the argument
        /// </summary>
        /// <param name="woundStateId">
        /// The ID of the wound state to update
        /// </param>
        /// <param name="attributeLookupId">
        /// ID of the attribute lookup for which to update the wound state.
        /// </param>
        public void UpdateWoundState(Guid woundStateId, Guid attributeLookupId)
        {
            var woundState = WoundState.Load(woundStateId);
            if (woundState == null)
            {
                throw new InvalidOperationException($"Unknown Wound State Id '{woundStateId}'");
            }

            woundState.AttributeLookupId = attributeLookupId;
            woundState.Save();
        }
        
        /// <summary>
        /// Gets wound state information for the specified ID
        /// </summary>
        /// <param name="woundStateId">
        /// The ID of the wound state to get
        /// </param>
        /// <param name="includeDeleted">
        /// True to return a record even if it is marked deleted; otherwise, false to return a record only if it is not marked deleted.
        /// </param>
        /// <returns>
        /// The <see cref="WoundState"/> for the specified ID
        /// </returns>
        public WoundState GetWoundState(Guid woundStateId, bool includeDeleted = false)
        {
            return WoundState.Load(woundStateId, includeDeleted);
        }

        /// <summary>
        /// Gets the wound states for a patient
        /// </summary>
        /// <param name="patientId">
        /// Patient id to query
        /// </param>
        /// <param name="includeDeleted">
        /// Include deleted.
        /// </param>
        /// <returns>
        /// The states.
        /// </returns>
        public List<WoundState> GetWoundStatesForPatient(Guid patientId, bool includeDeleted = false)
        {
            return WoundState.SelectByPatientId(patientId, includeDeleted);
        }

        /// <summary>
        /// The delete wound state.
        /// </summary>
        /// <param name="woundStateId">
        /// The id of the wound state.
        /// </param>
        /// <param name="auditLogActionId">
        /// The audit log action id.
        /// </param>
        /// <returns>
        /// A task.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// If the wound state is unknown.
        /// </exception>
        public async Task DeleteWoundState(Guid woundStateId, Guid auditLogActionId)
        {
            // Deleted rows are loaded so that a repeat call returns quietly instead of throwing.
            var woundState = this.GetWoundState(woundStateId, true);

            if (woundState == null)
            {
                throw new InvalidOperationException($"Unknown wound state id '{woundStateId}'");
            }

            if (woundState.IsDeleted)
            {
                return;
            }

            using (var command = new System.Data.SqlClient.SqlCommand())
            {
                command.CommandText = "sp_deleteWoundState";
                // Same 120-second timeout as wound deletion; the procedure records the audit
                // action id.
                command.CommandTimeout = 120;
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameterWithValue("@woundStateId", DbType.Guid, woundStateId);
                command.AddParameterWithValue(@"@auditLogActionId", DbType.Guid, auditLogActionId);
                await Database.Instance.ExecuteNonQueryAsync(command);
            }
        }

        /// <summary>
        /// The update baseline date.
        /// </summary>
        /// <param name="woundId">
        /// The id of the wound to update.
        /// </param>
        /// <param name="newDate">
        /// The new date.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// If the wound is unknown.
        /// </exception>
        public void UpdateBaselineDate(Guid woundId, ZonedDateTime newDate)
        {
            // Wound.Load is called with its default arguments, and a null result is reported as an
            // unknown id.
            var wound = Wound.Load(woundId);
            if (wound == null)
            {
                throw new InvalidOperationException($"Unknown wound id '{woundId}'.");
            }

            wound.Row.BaselineDate = newDate;

            // Nothing is written when the baseline date is unchanged.
            if (wound.IsDirty)
            {
                wound.Save();
            }
        }
    }
}
