/*
 * One order search hit: the order, encounter and patient ids plus its note values; Notes starts
 * out as an empty list.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.Note;

namespace Silhouette.Api.Order;

public class OrderSearchResultDto
{
    public Guid OrderId { get; set; }
    public List<NoteDto> Notes { get; set; } = new List<NoteDto>();
    public Guid EncounterId { get; set; }
    public Guid PatientId { get; set; }
}
