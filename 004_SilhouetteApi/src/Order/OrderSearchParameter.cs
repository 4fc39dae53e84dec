/*
 * Request shape for searching orders: free text, filter values given as From and To notes, an
 * optional attribute type to sort by, and paging.
 */
using System;
using Silhouette.Api.Note;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Order;

public sealed class OrderSearchParameter
{
    public string SearchText { get; set; }
    public FilterValue[] FilterValues { get; set; }
    public Guid? SortAttributeTypeId { get; set; }
    public SortDirection SortDirection { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}

public class FilterValue
{
    public NoteDto ValueFrom { get; set; }
    public NoteDto ValueTo { get; set; }
}
