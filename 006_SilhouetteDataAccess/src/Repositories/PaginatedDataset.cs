namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A class representing a page of results.
    /// </summary>
    public class PaginatedDataset<T>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PaginatedDataset{T}" />.
        /// </summary>
        /// <param name="dataset">The dataset.</param>
        /// <param name="totalCount">Total number of items.</param>
        public PaginatedDataset(IReadOnlyList<T> dataset, int totalCount)
        {
            // The dataset must not be null. An empty page uses an empty list.
            this.Dataset = dataset ?? throw new ArgumentNullException("dataset");
            // The total is stored as given and is not checked against Dataset.Count. It is
            // normally the count of the whole filtered set, not of this page.
            this.TotalCount = totalCount;
        }

        /// <summary>
        /// Gets the total number of objects available in the dataset.
        /// </summary>
        public int TotalCount { get; }

        /// <summary>
        /// Gets the dataset.
        /// </summary>
        public IReadOnlyList<T> Dataset { get; }
    }
}
