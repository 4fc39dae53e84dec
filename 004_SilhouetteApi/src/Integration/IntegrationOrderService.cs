/*
 * Creates or updates orders sent by an integration client, links each order to an encounter and
 * stores its notes. Both public methods run the same SaveOrder pipeline. It loads the requested
 * order definition version, validates the input, finds the encounter by Silhouette Id or by
 * identifier notes, and finds existing orders with the same trimmed order Id on that encounter. It
 * also matches an optional expected assessment type by name. The private SaveOrder overload then
 * writes the order and its notes in one ReadCommitted transaction, and most rejections come back
 * as error results with ModelInvalid, Conflict or NotFound status.
 */
using System;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Api.Note;
using Silhouette.Api.Order;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using log4net;
using NodaTime.Text;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Silhouette.Api.Integration
{
    using Order = Silhouette.DataAccess.Domain.Order;

    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

public class IntegrationOrderService : IIntegrationOrderService
{
/// <summary>
/// The logger for this class.
/// </summary>
private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationOrderService));

private readonly IConfigurationService configurationService;

private readonly IEncounterRepository encounterRepository;

private readonly IOrderRepository orderRepository;

private readonly IIntegrationEntitySearchService integrationEntitySearchService;

private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

private readonly IAssessmentRepository assessmentRepository;

private readonly IOrderService orderService;

/// <summary>
/// Initializes a new instance of the <see cref="IntegrationOrderService"/> class.
/// </summary>
public IntegrationOrderService(
IConfigurationService configurationService,
IEncounterRepository encounterRepository,
IOrderRepository orderRepository,
IIntegrationEntitySearchService integrationEntitySearchService,
IAssessmentTypeDataLoader assessmentTypeDataLoader,
IAssessmentRepository assessmentRepository,
IOrderService orderService)
{
this.configurationService = configurationService ?? throw new ArgumentNullException("configurationService");
this.encounterRepository = encounterRepository ?? throw new ArgumentNullException("encounterRepository");
this.orderRepository = orderRepository ?? throw new ArgumentNullException("orderRepository");
this.integrationEntitySearchService =
integrationEntitySearchService ?? throw new ArgumentNullException("integrationEntitySearchService");
this.assessmentTypeDataLoader =
assessmentTypeDataLoader ?? throw new ArgumentNullException("assessmentTypeDataLoader");
this.assessmentRepository = assessmentRepository;
this.orderService = orderService ?? throw new ArgumentNullException("orderService");
}

/// <summary>
/// Creates the specified order using the order input data.
/// </summary>
/// <param name="integrationOrder">The order to create using the attribute data provided.</param>
/// <returns>Returns an operation result containing the created order ID.</returns>
public IOperationResult<Guid> CreateOrder(IntegrationOrder integrationOrder)
{
// On create, createOnUpdateIfNotFound plays no part, because any existing order with the same
// order Id on the encounter yields a Conflict.
return this.SaveOrder(integrationOrder, true, false);
}

/// <summary>
/// Updates an existing order using the order data provided.
/// </summary>
/// <param name="integrationOrder">The order to update.</param>
/// <returns>Returns an operation result containing the updated order ID.</returns>
public IOperationResult<Guid> UpdateOrder(IntegrationOrder integrationOrder)
{
// The setting is read on each call by blocking on the configuration task. When it is true, an
// update that matches no order creates one instead of returning NotFound.
var createOnUpdateIfNotFound = this.configurationService.GetIntegrationConfiguration().Result
.CreateOnUpdateIfNotFound;

return this.SaveOrder(integrationOrder, false, createOnUpdateIfNotFound);
}

private IOperationResult<Guid> SaveOrder(
IntegrationOrder integrationOrder,
bool isCreate,
bool createOnUpdateIfNotFound)
{
// The order definition is found by the fixed order assessment type id combined with the version
// the caller supplies.
var orderAssessmentTypeVersionId =
new AssessmentTypeVersionId(DataAccessConstants.OrderAssessmentTypeId, integrationOrder.DefinitionVersion);

var (found, orderAssessmentTypeData) = this.assessmentTypeDataLoader.TryGet(orderAssessmentTypeVersionId);
if (!found)
{
return OperationResult<Guid>.Error(OperationStatus.ModelInvalid, "Assessment definition not found.");
}

if (orderAssessmentTypeData.IsDraft())
{
return OperationResult<Guid>.Error(
OperationStatus.ModelInvalid,
"Cannot save data using a draft assessment definition.");
}

// Field checks run only after the definition is known to exist and is not a draft; all field
// errors are returned together.
var operationErrors = IntegrationOrderValidator.IsValid(integrationOrder);
if (operationErrors.Any())
{
return OperationResult<Guid>.Error(OperationStatus.ModelInvalid, operationErrors);
}

// GetEncounterIdentifiers throws instead of returning an error result, so a missing active
// encounter definition surfaces as an exception to the caller.
var encounterIdentifiers = this.GetEncounterIdentifiers();
var hasValidEncounterIdentifier = IntegrationTypeValidation.HasValidEncounterIdentifier(
integrationOrder.EncounterIdentifier,
encounterIdentifiers);
if (!hasValidEncounterIdentifier)
{
return OperationResult<Guid>.Error(
OperationStatus.ModelInvalid,
"A Silhouette Encounter Id or Encounter Identifier Notes are required.");
}

var encounters = this.GetEncounters(integrationOrder.EncounterIdentifier);
if (!encounters.Any())
{
return OperationResult<Guid>.Error(
OperationStatus.ModelInvalid,
"Unable to find an encounter to link to the order.");
}

// Date notes are checked against the attribute types of the order definition version loaded above.
var areDatesValid =
IntegrationTypeValidation.AreAllDateFieldsValid(orderAssessmentTypeData, integrationOrder.Notes);
if (!areDatesValid)
{
return OperationResult<Guid>.Error(
OperationStatus.ModelInvalid,
"Invalid date note values provided.");
}

// When identifier notes match several encounters, the first one returned by the search is used,
// and LogSelectedEncounter records the others.
var selectedEncounter = encounters.First();

// Matching uses the trimmed order Id and is scoped to the chosen encounter, so the same order Id
// on another encounter does not count as a match.
var matchingOrders = this.orderRepository.GetOrdersByEncounterAndOrderId(
selectedEncounter.Id,
integrationOrder.OrderId.Trim(),
false);

if (isCreate && matchingOrders.Any())
{
Log.Error(
$"Unable to create the order because the following order(s) matched the order Id for encounter '{selectedEncounter.Id}'. "
+ $"Orders: {string.Join(",", matchingOrders.Select(e => e.Id))}");

return OperationResult<Guid>.Error(
OperationStatus.Conflict,
$"An order with the same Order Id already exists for Encounter '{selectedEncounter.Id}'");
}

// A null or blank name becomes an empty string. FindAssessmentTypes then returns an empty list and
// nothing is logged.
var expectedAssessmentTypeName = (integrationOrder.ExpectedAssessmentType ?? string.Empty).Trim();

var assessmentTypes = this.FindAssessmentTypes(expectedAssessmentTypeName);
// Logging runs before the count check, so an ambiguous name is logged with all matching Ids even
// though the request is rejected next.
LogAnyAssessmentTypeErrors(assessmentTypes, expectedAssessmentTypeName);

// Return an error if multiple assessment types have the same name
if (assessmentTypes.Count > 1)
{
return OperationResult<Guid>.Error(
OperationStatus.ModelInvalid,
"More than 1 assessment type matched the expected assessment type.");
}

// After the check above, zero or one types remain. An unknown name therefore gives null and the
// order is saved without an expected type (only a warning is logged), not rejected.
var expectedAssessmentTypeId = assessmentTypes.SingleOrDefault()?.Id;

var notesDtos = IntegrationNoteFieldMapper.MapToNoteDtos(integrationOrder.Notes, orderAssessmentTypeData);
LogSelectedEncounter(encounters, selectedEncounter);

Order order;

if (isCreate)
{
// A null order id makes the overload take its Create branch.
order = this.SaveOrder(
null,
orderAssessmentTypeData.AssessmentTypeVersion.Id,
selectedEncounter.Id,
integrationOrder,
notesDtos,
expectedAssessmentTypeId);

Log.Debug(
$"Created order '{order.Id}' for patient '{selectedEncounter.PatientId}' linked to encounter '{selectedEncounter.Id}' (on create).");
}
else
{
// Ensure we can update or create the order
if (!matchingOrders.Any() && !createOnUpdateIfNotFound)
{
Log.Warn(
"Unable to create the order on update because setting 'create on update if not found' is disabled and no matching orders were found.");

return OperationResult<Guid>.Error(
OperationStatus.NotFound,
"Unable to update the order because there were none matching the order Id.");
}

// Create or Update the order
if (!matchingOrders.Any())
{
order = this.SaveOrder(
null,
orderAssessmentTypeData.AssessmentTypeVersion.Id,
selectedEncounter.Id,
integrationOrder,
notesDtos,
expectedAssessmentTypeId);

Log.Debug(
$"Created order '{order.Id}' for patient '{selectedEncounter.PatientId}' linked to encounter '{selectedEncounter.Id}' (on update).");
}
else
{
// With several matches only the first is updated and the others are left unchanged.
// LogSelectedOrder warns about this.
order = matchingOrders.First();
LogSelectedOrder(matchingOrders, order, selectedEncounter);

// The returned entity is discarded. The result uses the Id of the matched order, which Update is
// given and so keeps.
this.SaveOrder(
order.Id,
orderAssessmentTypeData.AssessmentTypeVersion.Id,
selectedEncounter.Id,
integrationOrder,
notesDtos,
expectedAssessmentTypeId);

Log.Debug(
$"Update order '{order.Id}' for patient '{selectedEncounter.PatientId}' linked to encounter '{selectedEncounter.Id}' (on update).");
}
}

// The result carries the internal Guid of the order, not the caller's order Id string.
return OperationResult<Guid>.Ok(order.Id, null);
}

/// <summary>
/// Returns the integration identifier attribute types of the active encounter definition, which
/// HasValidEncounterIdentifier checks the caller's identifier against.
/// </summary>
private IEnumerable<AttributeType> GetEncounterIdentifiers()
{
var encounterAssessmentType = this.assessmentTypeDataLoader.GetActiveOrNull(
DataAccessConstants.EncounterAssessmentTypeId);
if (encounterAssessmentType == null)
{
throw new ApplicationException("Failed to load the active encouter definition.");
}

return encounterAssessmentType.GetIntegrationIdentifiers();
}

/// <summary>
/// A blank name skips the repository and yields an empty list; otherwise all active types with that
/// name are returned, possibly more than one.
/// </summary>
private List<AssessmentType> FindAssessmentTypes(string assessmentTypeName)
{
return !string.IsNullOrWhiteSpace(assessmentTypeName)
? this.assessmentRepository.GetActiveAssessmentTypesByName(assessmentTypeName)
: new List<AssessmentType>();
}

/// <summary>
/// The presence of orderId picks Update or Create. Update receives no order Id, definition version
/// or encounter, so those keep the values they had when the order was created.
/// </summary>
private Order SaveOrder(
Guid? orderId,
Guid assessmentTypeVersionId,
Guid encounterId,
IntegrationOrder integrationOrder,
NoteDto[] notesDtos,
Guid? expectedAssessmentTypeId)
{
var trimmedDescription = (integrationOrder.Description ?? string.Empty).Trim();
// These parses assume the validator has accepted Status and ScheduledDateUtc. Enum.Parse is
// case-insensitive like the validator's TryParse, and ParseResult.Value throws if parsing failed.
var parsedOrderStatus = (OrderStatus)Enum.Parse(typeof(OrderStatus), integrationOrder.Status, true);
var parsedScheduledDate = OffsetDateTimePattern.GeneralIso.Parse(integrationOrder.ScheduledDateUtc);
// The offset is applied when converting to an Instant, so 10:00 at offset +02:00 is stored as
// 08:00 UTC.
var isoInstant = parsedScheduledDate.Value.ToInstant();

// Commit is reached only after both the order write and the note save succeed, so the notes are
// stored in the same transaction as the order.
using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
{
var order = orderId.HasValue
? this.orderRepository.Update(
orderId.Value,
trimmedDescription,
parsedOrderStatus,
isoInstant,
integrationOrder.MaxAssessments,
expectedAssessmentTypeId)
: this.orderRepository.Create(
integrationOrder.OrderId.Trim(),
assessmentTypeVersionId,
trimmedDescription,
parsedOrderStatus,
isoInstant,
encounterId,
integrationOrder.MaxAssessments,
expectedAssessmentTypeId);

this.orderService.SaveOrderNotes(order.Id, notesDtos, assessmentTypeVersionId);

transaction.Commit();

return order;
}
}

/// <summary>
/// A Silhouette encounter Id takes priority and yields at most one encounter. If it is absent or
/// finds nothing, the search falls back to identifier notes. With no notes an empty array is
/// returned, and the caller treats that as an error.
/// </summary>
private IReadOnlyList<Encounter> GetEncounters(IntegrationEncounterIdentifier encounterIdentifier)
{
if (encounterIdentifier.SilhouetteEncounterId != null)
{
var encounter = this.encounterRepository.Get(encounterIdentifier.SilhouetteEncounterId.Value);
if (encounter != null)
{
return new[] { encounter };
}

Log.Warn($"Unable to find an encounter with Silhouette encounter Id '{encounterIdentifier.SilhouetteEncounterId.Value}'");
}

if (encounterIdentifier.EncounterIdentifierNotes == null || !encounterIdentifier.EncounterIdentifierNotes.Any())
{
return new Encounter[0];
}

var encounterAssessmentTypeData =
this.assessmentTypeDataLoader.GetActiveOrNull(DataAccessConstants.EncounterAssessmentTypeId);
// Only attribute types flagged as identifiers are passed to the search, so other encounter fields
// are never used for matching.
var allIdentifierTypes = encounterAssessmentTypeData.AttributeTypes.Where(type => type.IsIdentifier);

var searchValues = IntegrationNoteFieldMapper.MapToSearchValue(encounterIdentifier.EncounterIdentifierNotes);
var matchingEncounters = this.integrationEntitySearchService.FindEncountersByIdentifierNotes(
searchValues,
allIdentifierTypes);

return matchingEncounters;
}

/// <summary>
/// Logs nothing for a blank name. It warns when no type matched and logs an error with all matching
/// Ids when several matched.
/// </summary>
private static void LogAnyAssessmentTypeErrors(
IReadOnlyCollection<AssessmentType> assessmentTypes,
string expectedAssessmentTypeName)
{
if (string.IsNullOrWhiteSpace(expectedAssessmentTypeName))
{
return;
}

if (!assessmentTypes.Any())
{
Log.Warn($"Unable to find assessment type '{expectedAssessmentTypeName}' to set as the order's expected assessment type.");
return;
}

if (assessmentTypes.Count > 1)
{
Log.Error($"Assessment types '{string.Join(",", assessmentTypes.Select(type => type.Id))}' matched expected assessment type '{expectedAssessmentTypeName}'. "
+ $"Unable to determine the assessment type to link the order to. ");
}
}

/// <summary>
/// Warns with all matching Ids when more than one encounter matched, otherwise logs the single
/// match at Info level.
/// </summary>
private static void LogSelectedEncounter(
IReadOnlyCollection<Encounter> allMatchingEncounters,
Encounter selectedEncounter)
{
if (allMatchingEncounters.Count > 1)
{
Log.Warn($"More than 1 encounter matched the provided identifier note values. Matching encounter Ids: '{string.Join(",", allMatchingEncounters.Select(encounter => encounter.Id))}' "
+ $"Using encounter Id '{selectedEncounter.Id}'");
}
else
{
Log.Info($"A single encounter matched the provided identifier note values. Encounter Id: '{selectedEncounter.Id}'");
}
}

/// <summary>
/// Warns when several orders share the order Id on the encounter and names the one being updated,
/// otherwise logs the single match at Info level.
/// </summary>
private static void LogSelectedOrder(
IReadOnlyCollection<Order> allMatchingOrders,
Order selectedOrder,
Encounter selectedEncounter)
{
if (allMatchingOrders.Count > 1)
{
Log.Warn($"More than 1 order matched the provided order Id for encounter '{selectedEncounter.Id}'. "
+ $"Matching orders Ids: '{string.Join(",", allMatchingOrders.Select(order => order.Id))}'  "
+ $"Updating order '{selectedOrder.Id}' with order Id '{selectedOrder.OrderId}'");
}
else
{
Log.Info($"A single order matched the provided order Id '{selectedOrder.OrderId}'. "
+ $"Updating order '{selectedOrder.Id}' linked to encounter '{selectedEncounter.Id}' for patient '{selectedEncounter.PatientId}'");
}
}
}
}
