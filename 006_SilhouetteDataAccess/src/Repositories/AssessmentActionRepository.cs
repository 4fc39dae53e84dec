using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Util;

namespace Silhouette.DataAccess.Repositories
{
  /// <summary>
  /// An implementation of <see cref="IAssessmentActionRepository"/> that uses the domain classes and <see cref="DatabaseTransaction"/>
  /// to persist/retrieve data.
  /// </summary>
  public class AssessmentActionRepository : IAssessmentActionRepository
  {
    #region Public Methods

    /// <summary>
    /// Creates an <see cref="AssessmentAction"/> with the parameters passed in, attaching it to the applicable <see cref="Unit"/>s.
    /// </summary>
    /// <param name="name">The name of the <see cref="AssessmentAction"/> to be created.</param>
    /// <param name="description">The description of the <see cref="AssessmentAction"/> to be created.</param>
    /// <param name="status">The status of the <see cref="AssessmentAction"/> to be created.</param>
    /// <param name="outputType">The output type of the <see cref="AssessmentAction"/> to be created.</param>
    /// <param name="triggerType">The trigger type of the <see cref="AssessmentAction"/> to be created.</param>
    /// <param name="condition">The condition of the <see cref="AssessmentAction"/> to be created.</param>
    /// <param name="allUnits">Whether the <see cref="AssessmentAction"/> applies to all <see cref="Unit"/>s.</param>
    /// <param name="assessmentTypeId">The <see cref="AssessmentType.Id"/> of the <see cref="AssessmentAction"/> being created.</param>
    /// <param name="unitIds">The <see cref="Unit.Id"/>s of the <see cref="AssessmentAction"/> being created.</param>
    /// <param name="minDefinitionVersion">The minimum definition version required for this <see cref="AssessmentAction"/>.</param>
    /// <param name="maxDefinitionVersion">The maximum definition version which is supported by this <see cref="AssessmentAction"/>.</param>
    /// <returns>The newly created <see cref="AssessmentAction"/>.</returns>
    public AssessmentAction Create(Guid? id, string name, string description, AssessmentActionStatus status, AssessmentActionOutputType outputType, AssessmentActionTriggerType triggerType, string condition, bool allUnits, Guid? assessmentTypeId, IReadOnlyList<Guid> unitIds, int? minDefinitionVersion, int? maxDefinitionVersion)
    {
      // Passing allUnits together with specific unit ids is contradictory, so the request is
      // rejected before any row is built or saved. A null or empty unit list is accepted when
      // allUnits is true.
      if(allUnits && unitIds != null && unitIds.Any())
      {
        throw new InvalidOperationException("All units is true and unit id's have been provided. This combination is invalid.");
      }

      var assessmentAction = AssessmentAction.CreateNew(
        id: id,
        name: name,
        outputType: outputType,
        status: status,
        triggerType: triggerType,
        condition: condition,
        allUnits: allUnits,
        description: description,
        assessmentTypeId: assessmentTypeId,
        minDefinitionVersion: minDefinitionVersion,
        maxDefinitionVersion: maxDefinitionVersion);

      // The action row and all of its unit links are saved in one transaction. If any save throws,
      // disposing the transaction without Commit leaves neither the action nor a partial set of
      // links behind.
      using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
      {
        assessmentAction.Save(logChanges: true);

        // A null or empty list is valid and simply creates no unit links. Duplicate ids in unitIds
        // are not removed, so each copy is saved as its own link.
        if (unitIds != null && unitIds.Any())
        {
          foreach (var unitId in unitIds)
          {
            // The new action's Id is used as the foreign key here. Save is called before this
            // loop, so the link is created after its parent action row.
            var assessmentActionUnit = AssessmentActionUnit.CreateNew(unitId: unitId, assessmentActionId: assessmentAction.Id);

            assessmentActionUnit.Save(logChanges: true);
          }
        }

        transaction.Commit();
      }

      // The result is reloaded after the commit, so the caller gets the stored state rather than
      // the in-memory object built above.
      return AssessmentAction.Load(assessmentAction.Id);
    }

    /// <summary>
    /// Updates an existing <see cref="AssessmentAction"/> with the passed in values.
    /// </summary>
    /// <param name="id">Identifies the id of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="name">The name of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="description">The description of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="status">The status of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="actionType">The output type of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="triggerType">The trigger type of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="condition">The condition of the <see cref="AssessmentAction"/> to be updated.</param>
    /// <param name="allUnits">Whether the <see cref="AssessmentAction"/> applies to all <see cref="Unit"/>s.</param>
    /// <param name="assessmentTypeId">The <see cref="AssessmentType.Id"/> of the <see cref="AssessmentAction"/> being updated.</param>
    /// <param name="unitIds">The list of <see cref="Unit.Id"/>s to which the <see cref="AssessmentAction"/> is linked.</param>
    /// <param name="minDefinitionVersion">The minimum definition version required for this <see cref="AssessmentAction"/>.</param>
    /// <param name="maxDefinitionVersion">The maximum definition version which is supported by this <see cref="AssessmentAction"/>.</param>
    /// <returns>The updated <see cref="AssessmentAction"/>.</returns>
    public AssessmentAction Update(Guid id, string name, string description, AssessmentActionStatus status, AssessmentActionOutputType actionType, AssessmentActionTriggerType triggerType, string condition, bool allUnits, Guid? assessmentTypeId, IReadOnlyList<Guid> unitIds, int? minDefinitionVersion, int? maxDefinitionVersion, bool undelete = false)
    {
      // This is the same rule as in Create. If allUnits is true, specific unit ids must not be
      // supplied.
      if (allUnits && unitIds != null && unitIds.Any())
      {
        throw new InvalidOperationException("All units is true and unit id's have been provided. This combination is invalid.");
      }

      // The undelete flag is passed through to Load so that a soft-deleted action can still be
      // found. Without it, updating a deleted action would throw below.
      var assessmentAction = AssessmentAction.Load(id, undelete);

      if (assessmentAction == null)
      {
        throw new ArgumentException($"No Assessment Action with id {id} found.");
      }

      assessmentAction.AllUnits = allUnits;
      assessmentAction.AssessmentTypeId = assessmentTypeId;
      assessmentAction.Condition = condition;
      assessmentAction.Description = description;
      assessmentAction.Status = status;
      assessmentAction.Name = name;
      assessmentAction.TriggerType = triggerType;
      assessmentAction.Type = actionType;
      assessmentAction.MinDefinitionVersion = minDefinitionVersion;
      assessmentAction.MaxDefinitionVersion = maxDefinitionVersion;
      // The deleted flag is always cleared, so any successful update restores a soft-deleted
      // action, whatever undelete was.
      assessmentAction.Row.isDeleted = false;

      // The unit links are synced as a diff against the stored links. Links are never
      // hard-deleted, so a unit that was removed and later re-added reuses its old row instead of
      // getting a duplicate.
      using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
      {
        // Save the assessmentAction
        assessmentAction.Save(logChanges: true);

        // Get all currently linked units, even the ones that have been soft deleted; a unit linked more than once is keyed by a live link if it has one
        var links = AssessmentActionUnit.SelectByAssessmentAction(id, includeDeleted: true);
        var currentUnits = links.GroupBy(unit => unit.UnitFk).ToDictionary(group => group.Key, group => group.OrderBy(unit => unit.IsDeleted).First());

        // Get all currently active (e.g. not deleted) linked units Ids
        var active = currentUnits.Values.Where(unit => !unit.IsDeleted).Select(link => link.UnitFk).ToArray();

        // Get a list of the units which are to be added
        var toAdd = unitIds?.Except(active) ?? new Guid[0];

        // Get the list of the units which are to be removed
        var toRemove = (unitIds != null && unitIds.Any()) ?
          active.Except(unitIds) : // if there are unit ids, remove existing links not currently in the list
          active; // if there aren't any unit ids, remove all of the currently linked units

        // Process the units to be added
        foreach (var unitId in toAdd)
        {
          // If they were previously linked then 'undelete' them...
          if (currentUnits.TryGetValue(unitId, out var assessmentActionUnit))
          {
            // A link found in currentUnits and listed in toAdd must be soft-deleted, because
            // active links were excluded from toAdd. Clearing the flag restores that same link
            // row.
            assessmentActionUnit.IsDeleted = false;

            assessmentActionUnit.Save(logChanges: true);
          }
          else // otherwise create a new link for them.
          {
            var newAssessmentActionUnit = AssessmentActionUnit.CreateNew(unitId: unitId, assessmentActionId: id);

            newAssessmentActionUnit.Save(logChanges: true);
          }
        }

        // Process the units to be removed
        foreach (var unitId in toRemove)
        {
          foreach (var assessmentActionUnit in links.Where(link => link.UnitFk == unitId && !link.IsDeleted))
          {
            // Every live link of the unit is deleted, so a unit linked twice is unlinked. For
            // example, if active is {A,B} and unitIds is {B,C}, then A is deleted, C is added and
            // B is left untouched.
            assessmentActionUnit.Delete(hardDelete: false, logChanges: true);
          }
        }

        transaction.Commit();
      }

      return AssessmentAction.Load(assessmentAction.Id);
    }

    /// <summary>
    /// Creates an <see cref="AssessmentActionOutputEmail"/> with the parameters passed in, attaching it to the applicable <see cref="RecipientGroup"/>s.
    /// </summary>
    /// <param name="attachReport">The attachReport of the <see cref="AssessmentActionOutputEmail"/> to be created.</param>
    /// <param name="emailTemplateId">The emailTemplateId of the <see cref="AssessmentActionOutputEmail"/> to be created.</param>
    /// <param name="subject">The subject of the <see cref="AssessmentActionOutputEmail"/> to be created.</param>
    /// <param name="recipientGroupIds">The <see cref="RecipientGroup.Id"/>s of the <see cref="AssessmentActionOutputEmail"/> being created.</param>
    /// <returns>The newly created <see cref="AssessmentActionOutputEmail"/>.</returns>
    public AssessmentActionOutputEmail CreateOutputEmail(Guid assessmentActionId, bool attachReport, Guid emailTemplateId, string subject, IReadOnlyList<Guid> recipientGroupIds)
    {
      // The output email row is built outside the transaction but is only saved inside it, after
      // the template subject has been updated.
      var aaoe = AssessmentActionOutputEmail.CreateNew(
        attachReport: attachReport,
        emailTemplateId: emailTemplateId,
        assessmentActionId: assessmentActionId);

      using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
      {
        // The subject is stored on the shared email template file, not on the output email itself.
        // Any other output using this template will also see the new subject.
        var emailTemplate = EmailTemplateFile.Load(emailTemplateId);

        emailTemplate.Subject = subject;
        emailTemplate.Save(logChanges: true);

        aaoe.Save(logChanges: true);

        // Unlike Create, this loop has no null check. A null recipientGroupIds throws here, and
        // the template and email saves are then rolled back because Commit is never reached.
        foreach (var recipientGroupId in recipientGroupIds)
        {
          var assessmentActionOutputEmailRecipientGroup = AssessmentActionOutputEmailRecipientGroup.CreateNew(assessmentActionOutputEmailId: aaoe.Id, recipientGroupId: recipientGroupId);

          assessmentActionOutputEmailRecipientGroup.Save(logChanges: true);
        }

        transaction.Commit();
      }

      return AssessmentActionOutputEmail.Load(aaoe.Id);
    }

    /// <summary>
    /// Updates an <see cref="AssessmentActionOutputEmail"/> with the parameters passed in, attaching it to the applicable <see cref="RecipientGroup"/>s.
    /// </summary>
    /// <param name="assessmentActionOutputEmailId">The unique-identifier of the <see cref="AssessmentActionOutputEmail"/> to be updated.</param>
    /// <param name="attachReport">The attachReport of the <see cref="AssessmentActionOutputEmail"/> to be updated.</param>
    /// <param name="emailTemplateId">The emailTemplateId of the <see cref="AssessmentActionOutputEmail"/> to be updated.</param>
    /// <param name="subject">The subject of the <see cref="AssessmentActionOutputEmail"/> to be updated.</param>
    /// <param name="recipientGroupIds">The unique-identifiers of the <see cref="RecipientGroup"/>s to which this <see cref="AssessmentActionOutputEmail"/> is to be assigned.</param>
    /// <returns>The updated <see cref="AssessmentActionOutputEmail"/>.</returns>
    public AssessmentActionOutputEmail UpdateOutputEmail(Guid assessmentActionOutputEmailId, bool attachReport, Guid emailTemplateId, string subject, IReadOnlyList<Guid> recipientGroupIds, bool undelete = false)
    {
      // Lookup happens before the transaction opens. A missing email throws
      // InvalidOperationException here, while the other methods throw ArgumentException for a
      // missing id.
      var assessmentActionOutputEmail = AssessmentActionOutputEmail.Load(assessmentActionOutputEmailId, undelete);

      if (assessmentActionOutputEmail == null)
      {
        throw new InvalidOperationException($"Assessment Action Output Email with id {assessmentActionOutputEmailId} could not be found.");
      }

      using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
      {
        var emailTemplate = EmailTemplateFile.Load(emailTemplateId);

        emailTemplate.Subject = subject;
        emailTemplate.Save(logChanges: true);

        assessmentActionOutputEmail.AttachReport = attachReport;
        assessmentActionOutputEmail.EmailTemplateId = emailTemplateId;
        // As with Update, saving always clears the soft-delete flag, so any successful call
        // restores a deleted output email.
        assessmentActionOutputEmail.Row.isDeleted = false;
        assessmentActionOutputEmail.Save(logChanges: true);

        // Get all currently linked RecipientGroups, even the ones that have been soft deleted; a RecipientGroup linked more than once is keyed by a live link if it has one
        var links = AssessmentActionOutputEmailRecipientGroup.SelectByAssessmentActionOutputEmail(assessmentActionOutputEmailId, includeDeleted: true);
        var currentRecipientGroups = links.GroupBy(recipientGroup => recipientGroup.RecipientGroupFk).ToDictionary(group => group.Key, group => group.OrderBy(recipientGroup => recipientGroup.IsDeleted).First());

        // Get all currently active (e.g. not deleted) linked RecipientGroups Ids
        var active = currentRecipientGroups.Values.Where(recipientGroup => !recipientGroup.IsDeleted).Select(recipientGroup => recipientGroup.RecipientGroupFk).ToArray();

        // Get a list of the RecipientGroups which are to be added
        var toAdd = recipientGroupIds?.Except(active).ToArray() ?? new Guid[0];

        // Get the list of the RecipientGroups which are to be removed
        var toRemove = (recipientGroupIds != null && recipientGroupIds.Any()) ?
          active.Except(recipientGroupIds) : // if there are recipientGroupIds, remove existing links not currently in the list
          active; // if there aren't any recipientGroupIds, remove all of the currently linked RecipientGroups

        // Process the RecipientGroups to be added
        foreach (var recipientGroupId in toAdd)
        {
          // If they were previously linked then 'undelete' them...
          if (currentRecipientGroups.TryGetValue(recipientGroupId, out var assessmentActionOutputEmailRecipientGroup))
          {
            // These are previously soft-deleted links for this email. Reviving them keeps one row
            // per recipient group instead of inserting a duplicate link.
            assessmentActionOutputEmailRecipientGroup.IsDeleted = false;

            assessmentActionOutputEmailRecipientGroup.Save(logChanges: true);
          }
          else // otherwise create a new link for them.
          {
            var newAssessmentActionOutputEmailRecipientGroup = AssessmentActionOutputEmailRecipientGroup.CreateNew(assessmentActionOutputEmailId: assessmentActionOutputEmailId, recipientGroupId: recipientGroupId);

            newAssessmentActionOutputEmailRecipientGroup.Save(logChanges: true);
          }
        }

        // Process the RecipientGroups to be removed
        foreach (var recipientGroupId in toRemove)
        {
          foreach (var assessmentActionOutputEmailRecipientGroup in links.Where(link => link.RecipientGroupFk == recipientGroupId && !link.IsDeleted))
          {
            assessmentActionOutputEmailRecipientGroup.Delete(hardDelete: false, logChanges: true);
          }
        }

        transaction.Commit();
      }

      return AssessmentActionOutputEmail.Load(assessmentActionOutputEmail.Id);
    }

    /// <summary>
    /// Retrieves the <see cref="AssessmentAction"/> with the specified id.
    /// </summary>
    /// <param name="id">Identifies the <see cref="AssessmentAction"/> to be loaded.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public AssessmentAction Get(Guid id, bool includeDeleted = false)
    {
      // Guid.Empty is treated as a missing id. The exception is ArgumentNullException even though
      // Guid cannot be null.
      if (id == Guid.Empty)
      {
        throw new ArgumentNullException(nameof(id), "An assessment action id is required.");
      }

      return AssessmentAction.Load(id, includeDeleted);
    }

    /// <summary>
    /// Gets all of <see cref="AssessmentAction"/> entities related to the <see cref="AssessmentType"/> with the specified id.
    /// </summary>
    /// <param name="assessmentTypeId">Identifies the <see cref="AssessmentType"/> containing <see cref="AssessmentAction"/>s to be loaded.</param>
    /// <returns>An initialised <see cref="IList{T}"/> containing <see cref="AssessmentAction"/> which may be empty.</returns>
    public IList<AssessmentAction> GetByAssessmentType(Guid assessmentTypeId, bool includeDeleted = false)
    {
      if (assessmentTypeId == Guid.Empty)
      {
        throw new ArgumentException("An Assessment Type Id is required.");
      }

      return AssessmentAction.SelectByAssessmentType(assessmentTypeId, includeDeleted);
    }

    /// <summary>
    /// Gets all of <see cref="Unit"/> entities related to the <see cref="AssessmentAction"/> with the specified id.
    /// </summary>
    /// <param name="assessmentActionId">Identifies the <see cref="AssessmentAction"/> containing <see cref="Unit"/>s to be loaded.</param>
    /// <returns>An initialised <see cref="IList{T}"/> containing <see cref="Unit"/> which may be empty.</returns>
    public IList<Unit> GetUnitsForAssessmentAction(Guid assessmentActionId)
    {
      return Unit.SelectByAssessmentAction(assessmentActionId, includeDeleted: false);
    }

    /// <summary>
    /// Gets all of <see cref="AssessmentActionUnit"/> entities related to the <see cref="Unit"/> with the specified id.
    /// </summary>
    /// <param name="unitId">Identifies the <see cref="Unit"/> containing <see cref="AssessmentActionUnit"/>s to be loaded.</param>
    /// <returns>An initialised <see cref="IList{T}"/> containing <see cref="AssessmentActionUnit"/> which may be empty.</returns>
    public IList<AssessmentActionUnit> GetByUnit(Guid unitId)
    {
      return AssessmentActionUnit.SelectByUnitId(unitId, includeDeleted: false);
    }

    /// <summary>
    /// Gets all of <see cref="AssessmentActionOutputEmail"/> entities related to the <see cref="AssessmentType"/> with the specified id.
    /// </summary>
    /// <param name="assessmentTypeId">Identifies the <see cref="AssessmentType"/> containing <see cref="AssessmentAction"/>s to be loaded.</param>
    /// <returns>An initialised <see cref="IList{T}"/> containing <see cref="AssessmentActionOutputEmail"/> which may be empty.</returns>
    public IList<AssessmentActionOutputEmail> GetAssessmentActionOutputEmailsByAssessmentType(Guid assessmentTypeId, int offset, int fetch)
    {
      if (assessmentTypeId == Guid.Empty)
      {
        throw new ArgumentException("An Assessment Type Id is required.");
      }

      return AssessmentActionOutputEmail.SelectByAssessmentType(assessmentTypeId, offset, fetch, includeDeleted: false);
    }

    /// <summary>
    /// Gets all of <see cref="AssessmentActionOutputEmail"/> entities related to the <see cref="AssessmentAction"/> with the specified id.
    /// </summary>
    /// <param name="assessmentActionId">The unique-identifier of the <see cref="AssessmentAction"/>.</param>
    /// <param name="includeDeleted">Indicates whether to include deleted <see cref="AssessmentActionOutputEmail"/>s.</param>
    /// <returns>An initialised <see cref="IList{T}"/> containing <see cref="AssessmentActionOutputEmail"/> which may be empty.</returns>
    public IList<AssessmentActionOutputEmail> GetAssessmentActionOutputEmailsByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
    {
      return AssessmentActionOutputEmail.SelectByAssessmentAction(assessmentActionId, includeDeleted);
    }

    /// <summary>
    /// Gets all of <see cref="RecipientGroup"/> entities related to the <see cref="AssessmentActionOutputEmail"/> with the specified id.
    /// </summary>
    /// <param name="outputEmailId">The unique-identifier of the <see cref="AssessmentActionOutputEmail"/>.</param>
    /// <returns>An initialised <see cref="IList{T}"/> containing <see cref="RecipientGroup"/> which may be empty.</returns>
    public IList<RecipientGroup> GetRecipientGroupsForAssessmentActionOutputEmail(Guid outputEmailId)
    {
      return RecipientGroup.SelectByAssessmentActionOutputEmail(outputEmailId, includeDeleted: false);
    }

    /// <summary>
    /// Deletes the specified <see cref="AssessmentAction"/> and its linked <see cref="AssessmentActionUnit"/>s.
    /// </summary>
    /// <param name="id">The unique-identifier for the <see cref="AssessmentAction"/> to be deleted.</param>
    public void Delete(Guid id)
    {
      // Load is called without includeDeleted, so deleting an action that is already soft-deleted
      // throws here instead of doing nothing.
      var assessmentAction = AssessmentAction.Load(id);
      if (assessmentAction == null)
      {
        throw new ArgumentException($"Assessment Action with id: {id} could not be found.");
      }

      var assessmentActionUnits = AssessmentActionUnit.SelectByAssessmentAction(id, includeDeleted: false);

      using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
      {
        // Only active unit links are soft-deleted, together with the action, in one transaction.
        // Output emails are not touched here; DeleteAssessmentActionOutputEmailByAssessmentAction
        // handles them.
        foreach (var unit in assessmentActionUnits)
        {
          unit.Delete(hardDelete: false, logChanges: true);
        }

        assessmentAction.Delete(hardDelete: false, logChanges: true);

        transaction.Commit();
      }
    }

    /// <summary>
    /// Deletes all <see cref="AssessmentActionOutputEmail"/> linked to an <see cref="AssessmentAction"/>.
    /// </summary>
    /// <param name="assessmentActionId">The unique-identifier for the <see cref="AssessmentAction"/> being deleted.</param>
    /// <param name="logChanges">Should the delete be logged in the audit database.</param>
    public void DeleteAssessmentActionOutputEmailByAssessmentAction(Guid assessmentActionId, bool logChanges = true)
    {
      using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
      {
        // The recipient-group links are soft-deleted before their parent output emails, all in one
        // transaction, so a failure leaves both unchanged.
        var assessmentActionOutputEmailRecipientGroups = AssessmentActionOutputEmailRecipientGroup.SelectByAssessmentAction(assessmentActionId, includeDeleted: false);

        foreach (var assessmentActionOutputEmailRecipientGroup in assessmentActionOutputEmailRecipientGroups)
        {
          assessmentActionOutputEmailRecipientGroup.Delete(hardDelete: false, logChanges: logChanges);
        }

        var assessmentActionOutputEmails = AssessmentActionOutputEmail.SelectByAssessmentAction(assessmentActionId, includeDeleted: false);

        foreach (var assessmentActionOutputEmail in assessmentActionOutputEmails)
        {
          assessmentActionOutputEmail.Delete(hardDelete: false, logChanges: logChanges);
        }

        transaction.Commit();
      }
    }
    #endregion
  }
}
