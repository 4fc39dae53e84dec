/*
 * Carries the identifiers describing one Silhouette system event, with each constructor accepting
 * and checking a different set of IDs for its kind of event: assessment or patient, order linked
 * or unlinked, order status changed, patient only, and progress note. Properties a constructor
 * does not assign keep their defaults, so consumers read Guid.Empty, null or the enum default for
 * them. The two ID lists start empty rather than null and are replaced only by the constructors
 * that assign them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Repositories;

public sealed class SystemEventData
{
  /// <summary>
  /// Only the order status constructor replaces this list, so with every other constructor it stays
  /// an empty list.
  /// </summary>
  public IList<Guid> LinkedAssessmentIds { get; } = new List<Guid>();

  // Allow access to the AssessmentIds in case there are multiple actions that have occurred. e.g. when a patient is created, the assessments will also be created.
  public IList<Guid> AssessmentActionIds { get; } = new List<Guid>();

  /// <summary>
  /// Assigned only by the order status constructor; otherwise it holds the default OrderStatus
  /// value.
  /// </summary>
  public OrderStatus OrderStatus { get; }

  public Guid SystemEventId { get; }

  public Guid AssessmentId { get; }

  public Guid PatientId { get; }

  public Guid? ProgressNoteRevisionId { get; }

  // Either an assessment version id or an assessment type id.
  public Guid AssessmentTypeVersionId { get; }

  public Guid? OrderId { get; }

  public Guid? SourcePatientId { get; }

  public SilhouetteSystemEvent EventType { get; }

  // Constructor for Assessment and Patient related events.
  public SystemEventData(IList<Guid> assessmentActionIds, Guid systemEventId, Guid assessmentId, Guid patientId, Guid assessmentTypeVersionId, SilhouetteSystemEvent eventType, Guid? sourcePatientId = null)
  {
    // Checks run in this order and the first failure wins, so an empty list is reported before any
    // ID problem.
    if (assessmentActionIds == null || !assessmentActionIds.Any())
      throw new ArgumentException("Assessment action ids are required.");

    if (systemEventId == Guid.Empty)
      throw new ArgumentException("The system event id is required.");

    // Assessment-type events need an assessment ID, while patient-type events must pass Guid.Empty
    // for it.
    if (eventType.IsAssessmentSystemEventType() && assessmentId == Guid.Empty)
      throw new ArgumentException("The assessment id is required.");

    if (eventType.IsPatientSystemEventType() && assessmentId != Guid.Empty)
      throw new ArgumentException("The assessment id is not applicable for Patient events.");

    if (patientId == Guid.Empty)
      throw new ArgumentException("The patient id is required.");

    if (assessmentTypeVersionId == Guid.Empty)
      throw new ArgumentException("The assessment type id is required.");

    // The event type is checked last, so an unsupported type with an empty patient ID reports the
    // missing patient ID instead.
    if (!eventType.IsAssessmentOrPatientSystemEventType())
      throw new ArgumentException("This constructor only supports Assessment and Patient events.");

    // Stores the caller's list itself, so later changes the caller makes to that list show through
    // here.
    AssessmentActionIds = assessmentActionIds;
    SystemEventId = systemEventId;
    AssessmentId = assessmentId;
    PatientId = patientId;
    AssessmentTypeVersionId = assessmentTypeVersionId;
    EventType = eventType;
    SourcePatientId = sourcePatientId;
  }

  public SystemEventData(Guid orderId, Guid assessmentId, Guid patientId, SilhouetteSystemEvent eventType, Guid systemEventId)
  {
    if (orderId == Guid.Empty)
      throw new ArgumentException("The order id is required.");

    if (assessmentId == Guid.Empty)
      throw new ArgumentException("The assessment id is required.");

    if (patientId == Guid.Empty)
      throw new ArgumentException("The patient id is required");

    // The event type is checked only after the three IDs, and the system event ID is checked only
    // for the two supported types.
    switch (eventType)
    {
      case SilhouetteSystemEvent.OrderLinked:
      case SilhouetteSystemEvent.OrderUnlinked:
        if (systemEventId == Guid.Empty)
          throw new ArgumentException("The system event id is required.");

        OrderId = orderId;
        AssessmentId = assessmentId;
        PatientId = patientId;
        EventType = eventType;
        SystemEventId = systemEventId;
        break;
      default:
        throw new ArgumentException("This constructor only supports order linked and unlinked events.");
    }
  }

  /// <summary>
  /// Here patientId is stored without a check, so it may be Guid.Empty.
  /// </summary>
  public SystemEventData(Guid orderId, Guid patientId, OrderStatus orderStatus, Guid[] linkedAssessmentIds, SilhouetteSystemEvent eventType, Guid systemEventId)
  {
    if (orderId == Guid.Empty)
      throw new ArgumentException("The order id is required.");

    if (eventType != SilhouetteSystemEvent.OrderStatusChanged)
      throw new ArgumentException("This constructor only supports order status changed events.");

    if (systemEventId == Guid.Empty)
      throw new ArgumentException("The system event id is required.");

    OrderId = orderId;
    PatientId = patientId;
    OrderStatus = orderStatus;
    // A null argument becomes an empty array; because an array is fixed-size, calling Add on this
    // IList throws NotSupportedException.
    LinkedAssessmentIds = linkedAssessmentIds ?? Array.Empty<Guid>();
    EventType = eventType;
    SystemEventId = systemEventId;
  }

  /// <summary>
  /// Any event type is accepted, and sourcePatientId stays null unless it is given.
  /// </summary>
  public SystemEventData(Guid systemEventId, Guid patientId, SilhouetteSystemEvent eventType, Guid? sourcePatientId = null)
  {
    if (systemEventId == Guid.Empty)
      throw new ArgumentException("The system event id is required.");

    if (patientId == Guid.Empty)
      throw new ArgumentException("The patient id is required.");

    SystemEventId = systemEventId;
    PatientId = patientId;
    EventType = eventType;
    SourcePatientId = sourcePatientId;
  }

  // Constructor for Assessment events.
  public SystemEventData(IList<Guid> assessmentActionIds, Guid systemEventId, Guid patientId, Guid progressNoteRevisionId, SilhouetteSystemEvent eventType)
  {
    // Nothing is checked here, so a null list replaces the initial empty one; AssessmentId and
    // AssessmentTypeVersionId stay Guid.Empty.
    AssessmentActionIds = assessmentActionIds;
    SystemEventId = systemEventId;
    PatientId = patientId;
    ProgressNoteRevisionId = progressNoteRevisionId;
    EventType = eventType;
  }
}
