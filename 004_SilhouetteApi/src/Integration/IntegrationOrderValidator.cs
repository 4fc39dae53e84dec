/*
 * Checks an integration order's order Id, status and scheduled date, and collects every failing
 * field rather than stopping at the first. The status and date checks use the same
 * case-insensitive enum parse and ISO pattern that IntegrationOrderService later relies on when it
 * parses these values without checking.
 */
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using NodaTime;
using NodaTime.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Integration
{
public static class IntegrationOrderValidator
{
/// <summary>
/// The limit applies after trimming: 250 characters with 10 spaces around them (260 raw) passes.
/// </summary>
public const int OrderIdMaximumLength = 256;

/// <summary>
/// Validates the integration order input values.
/// </summary>
/// <param name="integrationOrder">Integration order to validate.</param>
/// <returns>Returns a list of operation errors (if any).</returns>
public static OperationError[] IsValid(IntegrationOrder integrationOrder)
{
// A null order returns this single error and no further checks are made.
if (integrationOrder == null)
{
return new[]
{
new OperationError("integrationOrder", "An integration order is required.")
};
}

var invalidReasons = new List<OperationError>();
if (string.IsNullOrWhiteSpace(integrationOrder.OrderId))
{
invalidReasons.Add(new OperationError("OrderId", "An order Id is required."));
}
else if (integrationOrder.OrderId.Trim().Length > OrderIdMaximumLength)
{
invalidReasons.Add(new OperationError("OrderId", $"The order Id must not exceed {OrderIdMaximumLength} characters."));
}

if (string.IsNullOrWhiteSpace(integrationOrder.Status))
{
invalidReasons.Add(new OperationError("Status", "A status is required."));
}
else
{
// Enum.TryParse ignores case and also accepts numeric strings.
var isValidStatus = Enum.TryParse(integrationOrder.Status, true, out OrderStatus _);
if (!isValidStatus)
{
invalidReasons.Add(new OperationError("Status", "Invalid order status."));
}
}

if (string.IsNullOrWhiteSpace(integrationOrder.ScheduledDateUtc))
{
invalidReasons.Add(new OperationError("ScheduledDateUtc", "A schedule date is required."));
}
else
{
// This uses the same GeneralIso offset pattern that the service uses to parse the date, so a value
// accepted here will parse there too.
var isValidScheduleDate = OffsetDateTimePattern.GeneralIso.Parse(integrationOrder.ScheduledDateUtc).Success;
if (!isValidScheduleDate)
{
invalidReasons.Add(new OperationError(
nameof(integrationOrder.ScheduledDateUtc),
"The schedule date must be ISO 8601 Date Time compatible."));
}
}

// An empty array means the order is valid, and the service checks it with Any().
return invalidReasons.ToArray();
}
}
}
