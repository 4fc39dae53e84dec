/*
 * Generic list helpers that treat a list as a closed ring. Between collects the items strictly
 * between two members in either direction, Shift rotates the list to start at a member, and Next
 * steps to a successor, wrapping at the ends. Items are found with IndexOf, so with repeated
 * values the first occurrence is used. Two small helpers order vectors by distance from a point
 * and swap Left and Right turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Useful extension methods
    /// From our friends at Stackoverflow.com
    /// Used unmodified
    /// Last accessed 16 November 2016
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Forwards walks up from first and wraps past the end: in [a,b,c,d,e], first b and second
        /// d give [c], while first d and second b give [e,a]. Passing the same item twice forwards
        /// yields every other item around the ring.
        /// </summary>
        public static List<T> Between<T>(this List<T> list, T first, T second, bool forwards = true)
        {
            var indexOfFirst = list.IndexOf(first);
            var indexOfSecond = list.IndexOf(second);

            if (indexOfFirst == -1) throw new ArgumentOutOfRangeException("first", "The first item is not in the list.");
            if (indexOfSecond == -1) throw new ArgumentOutOfRangeException("second", "The second item is not in the list.");

            if (forwards)
            {
                if (indexOfFirst < indexOfSecond)
                {
                    return list.Skip(indexOfFirst + 1).Take(indexOfSecond - indexOfFirst - 1).ToList();
                }

                var between1 = list.Skip(indexOfFirst + 1).ToList();
                var between2 = list.Take(indexOfSecond);

                between1.AddRange(between2);

                return between1;
            }

            // Backwards with wrap walks down from first past the start: first b and second d in
            // [a,b,c,d,e] give [a] then [e], so [a,e].
            if (indexOfFirst < indexOfSecond)
            {
                var between1 = list.Take(indexOfFirst).Reverse().ToList();
                var between2 = list.Skip(indexOfSecond + 1).Reverse().ToList();

                between1.AddRange(between2);

                return between1;
            }

            // Backwards without wrap: first d and second b give Skip(2) = [c,d,e], then Take(1) =
            // [c], reversed to [c].
            var all = list.Skip(indexOfSecond + 1).ToList();
            var between = all.Take(indexOfFirst - indexOfSecond - 1).ToList();

            between.Reverse();

            return between;
        }
        /// <summary>
        /// Builds a new rotated list and leaves the input unchanged: [a,b,c,d] with newStart c
        /// gives [c,d,a,b].
        /// </summary>
        public static List<T> Shift<T>(this List<T> list, T newStartOfList)
        {
            var indexOfNewStartOfList = list.IndexOf(newStartOfList);

            if (indexOfNewStartOfList == -1) throw new ArgumentOutOfRangeException("newStartOfList", "The item is not in the list.");

            var before = list.Skip(indexOfNewStartOfList);
            var after = list.Take(indexOfNewStartOfList);

            var result = new List<T>();

            result.AddRange(before);
            result.AddRange(after);

            return result;
        }

        public static T Next<T>(this IList<T> list, T item)
        {
            // The last item wraps to index 0, and an item missing from a non-empty list also
            // yields the first element, because IndexOf returns -1.
            int newIndex = list.IndexOf(item) + 1 == list.Count ? 0 : list.IndexOf(item) + 1;
            return list[newIndex];
        }

        /// <summary>
        /// The vectors ordered by distance from point, nearest first.
        /// </summary>
        public static List<vector> OrderClosestToPoint(this List<vector> vectors, vector point)
        {
            // Squared length sorts in the same order as length without a square root, and OrderBy
            // is stable, so equal distances keep their input order.
            return vectors.OrderBy(v => (v - point).NormSqr).ToList();
        }

        public static Turn SwitchLeftAndRight(this Turn turn)
        {
            switch (turn)
            {
                case Turn.Left:
                    return Turn.Right;
                case Turn.Right:
                    return Turn.Left;
                // Any other Turn value is returned unchanged.
                default:
                    return turn;
            }
        }
    }
}
