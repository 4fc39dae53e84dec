/*
 * Options for listing progress notes: free search text, sort field and direction, page number and
 * page size.
 */
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.ProgressNote.Dtos
{
    public class ProgressNoteSearchParameter
    {
        public string SearchText { get; set; }
        public SortDirection SortDirection { get; set; }
        public ProgressNoteSortFieldType SortField { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
