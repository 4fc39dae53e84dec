/*
 * Adds a check that treats a null sequence the same as an empty one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess
{
  // ReSharper disable once InconsistentNaming
  public static class LinqExtension
  {
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
    {
      return source == null || !source.Any();
    }
  }
}
