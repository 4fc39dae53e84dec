/*
 * Returns every value of enum type T. The generic constraints still accept non-enum structs such
 * as int, so a runtime IsEnum check throws ArgumentException for those.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api
{
    public static class EnumExtensions
    {
        public static IEnumerable<T> GetEnumValues<T>()
            where T : struct, IComparable, IFormattable, IConvertible
        {
            
            var t = typeof(T);
            if (!t.IsEnum)
            {
                throw new ArgumentException();
            }


            return Enum.GetValues(t).OfType<T>();
        }
    }
}
