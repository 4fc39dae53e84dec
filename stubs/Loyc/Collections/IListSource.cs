// Stand-in for Loyc.Collections.IListSource<T> (Loyc is not served): a read-only list.
using System.Collections.Generic;

namespace Loyc.Collections
{
    public interface IListSource<out T> : IReadOnlyList<T>
    {
    }

    internal sealed class ListSource<T> : List<T>, IListSource<T>
    {
        public ListSource(IEnumerable<T> items) : base(items)
        {
        }
    }
}
