/*
 * Holds one page of results with a flag telling whether more records follow it.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Repositories
{
    public class CursorPaginatedDataset<T>
    {
        public IReadOnlyList<T> Dataset { get; }

        public bool? HasMoreRecords { get; }

        /// <summary>
        /// The flag is nullable and defaults to false, and null leaves it undetermined. A null
        /// dataset throws.
        /// </summary>
        public CursorPaginatedDataset(IReadOnlyList<T> dataset, bool? hasMoreRecords = false)
        {
            Dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
            HasMoreRecords = hasMoreRecords;
        }
    }

}
