/*
 * Turns page requests into row ranges. PageRows gives a 1-based inclusive start and end row, and
 * FetchOffSet gives a zero-based offset and a fetch count. Both clamp the page size to between 1
 * and Constants.MaximumPageSize through EnsurePageSizeInRange.
 */
namespace Silhouette.Api
{
    public static class PaginationHelper
    {
        /// <summary>
        /// The arguments come in the order pageSize, then page, unlike the FetchOffSet helpers.
        /// Page 3 with size 20 gives rows 41 to 60, and a page of 0 or below is treated as page 1.
        /// </summary>
        public static PageRows GetPageRows(int pageSize, int page)
        {
            pageSize = EnsurePageSizeInRange(pageSize);
            page = EnsurePageInRange(page);

            var startRow = ((page - 1) * pageSize) + 1;
            var endRow = (pageSize * page);
            
            return new() { StartRow = startRow, EndRow = endRow };
        }

        public static FetchOffSet GetFetchOffSet(int page, int pageSize)
        {
            return new FetchOffSet(page, pageSize);
        }

        /// <summary>
        /// Only a pageSize of exactly 0 returns the shared ZeroRows instance, in which every value
        /// is 0. Negative sizes still go through the clamp and fetch one row.
        /// </summary>
        public static FetchOffSet GetFetchOffSetAllowZeroRows(int page, int pageSize)
        {
            return pageSize == 0 ? FetchOffSet.ZeroRows
                                 : new FetchOffSet(page, pageSize);
        }

        private static int EnsurePageInRange(int page)
        {
            if ( page < 1)
            {
                page = 1;
            }

            return page;
        }

        public static int EnsurePageSizeInRange(int pageSize)
        {
            if (pageSize < 1)
            {
                pageSize = 1;
            }
            else if (pageSize > Constants.MaximumPageSize)
            {
                pageSize = Constants.MaximumPageSize;
            }

            return pageSize;
        }
    }

    public class PageRows
    {
        public int StartRow { get; set; }

        public int EndRow { get; set; }
    }

    public class FetchOffSet
    {
        /// <summary>
        /// Built by the private constructor, so Offset, Fetch and PageNumber all stay 0.
        /// </summary>
        public static readonly FetchOffSet ZeroRows = new();

        private FetchOffSet()
        {
        }

        /// <summary>
        /// Here page is zero-based and clamped to between 0 and Constants.MaximumPageNumber. Page 2
        /// with size 25 gives Offset 50 and Fetch 25.
        /// </summary>
        public FetchOffSet( int page, int pageSize)
        {
            if ( page < 0)
            {
                page = 0;
            }
            else if (page > Constants.MaximumPageNumber)
            {
                page = Constants.MaximumPageNumber;
            }

            var fetch = PaginationHelper.EnsurePageSizeInRange( pageSize);
            var offset = page * fetch;

            Offset = offset;
            Fetch = fetch;
            PageNumber = page;
        }

        public int Offset { get; }
        
        public int Fetch { get; }

        public int PageNumber { get; }
    }
}
