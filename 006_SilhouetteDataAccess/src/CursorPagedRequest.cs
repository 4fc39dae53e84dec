/*
 * Pairs a page cursor of any reference type with an optional page size limit, both fixed at
 * construction.
 */
namespace Silhouette.DataAccess
{
    public class CursorPagedRequest<T> where T : class
    {
        public T Cursor { get; }
        public int? Limit { get; }

        public CursorPagedRequest(T cursor, int? limit = null)
        {
            Cursor = cursor;
            Limit = limit;
        }
    }
}
