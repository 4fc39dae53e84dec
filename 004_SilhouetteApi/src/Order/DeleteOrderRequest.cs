/*
 * Request body for deleting an order, with an optional reason of at most 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Order
{
  public class DeleteOrderRequest
  {
    [StringLength(256)]
    public string Reason { get; set; }
  }
}
