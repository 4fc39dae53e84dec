/*
 * Pairs an integer index with a double value. The nested comparer orders pairs by value, ascending
 * by default or descending on request, so sorting keeps each value tied to its index.
 */
using System.Collections.Generic;

namespace Galtetec.Geometry
{
    public class tuple
    {
        public readonly int index;
        public readonly double value;
        public tuple(int index, double value)
        {
            this.index = index;
            this.value = value;
        }
        public class sorter : IComparer<tuple>
        {
            private bool ascending;
            public sorter(bool ascending)
            {
                this.ascending = ascending;
            }
            public sorter()
            {
                ascending = true;
            }
            public int Compare(tuple a, tuple b)
            {
                if (a.value == b.value)
                    return 0;
                if (ascending)
                    return a.value > b.value ? 1 : -1;
                else
                    return a.value > b.value ? -1 : 1;
            }
        }
    }
}
