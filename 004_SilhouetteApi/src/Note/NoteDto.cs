/*
 * Holds one note: the attribute type it answers and its typed value.
 */
using Silhouette.Api.Image.Dtos;
using Silhouette.DataAccess.Repositories;
using System;

namespace Silhouette.Api.Note
{
    public class NoteDto
    {
        public Guid AttributeTypeId { get; set; }

        public NoteValue Value {get;set;}
    }

}
