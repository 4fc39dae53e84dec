using System.Linq;
using Silhouette.Api.Integration;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// An order sent by the integration engine is checked field by field, and every problem is
    /// reported at once.
    /// </summary>
    public class IntegrationOrderTests
    {
        [Fact]
        public void An_order_with_a_long_id_and_a_date_without_offset_reports_both_and_takes_its_status_in_any_case()
        {
            var order = new IntegrationOrder
            {
                OrderId = new string('7', IntegrationOrderValidator.OrderIdMaximumLength + 1),
                Status = "active",
                ScheduledDateUtc = "2024-01-01T10:00:00"
            };

            var errors = IntegrationOrderValidator.IsValid(order);

            Assert.Equal(new[] { "OrderId", "ScheduledDateUtc" }, errors.Select(error => error.Field));
        }
    }
}
