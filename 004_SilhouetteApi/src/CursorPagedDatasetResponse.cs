/*
 * Holds one page of results and the cursor string a client sends to fetch the next page; both are
 * stored as given.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Silhouette.Api
{
    public class CursorPagedDatasetResponse<T> 
    {
        public string NextCursor { get; set; }
        public List<T> Dataset { get; set; }

        public CursorPagedDatasetResponse(List<T> dataset, string nextCursor)
        {
            this.Dataset = dataset;
            NextCursor = nextCursor;
        }
    }
}
