/*
 * A nullable counts as empty when it has no value or holds default(T): for int?, both null and 0
 * give true.
 */
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api
{
    public static class NullableExtensions
    {
        public static bool IsNullOrDefault<T>(this T? self)
            where T : struct
        {
            return self.HasValue ? self.Value.Equals(default(T)) : true;
        }
    }
}
