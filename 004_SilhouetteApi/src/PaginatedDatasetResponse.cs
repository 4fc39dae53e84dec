/*
 * Immutable page of results together with the paging numbers that describe it.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api
{
    public class PaginatedDatasetResponse<T>
    {
        public int PageNumber { get; }

        public int PageSize { get; }

        public int TotalCount { get; }

        public IReadOnlyList<T> Dataset { get; }

        public PaginatedDatasetResponse(IReadOnlyList<T> dataset, int pageNumber, int pageSize, int totalCount)
        {
            // A null dataset throws. The page number, page size and total are stored as given,
            // with no range checks.
            Dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
            PageNumber = pageNumber;
            PageSize = pageSize;
            TotalCount = totalCount;
        }
    }
}
