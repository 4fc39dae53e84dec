/*
 * Gives validator subclasses a protected helper that runs ValidationExtension.TryValidateObject on
 * an item and returns its OperationError list.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api
{
  public class BaseValidator
  {
    protected List<OperationError> TryValidateObject<T>(T item) where T : class
    {
      return ValidationExtension.TryValidateObject(item);
    }
  }
}
