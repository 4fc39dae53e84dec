/*
 * Progress note data for creation: the shared fields plus a password.
 */
namespace Silhouette.Api.ProgressNote.Dtos
{
    public class ProgressNoteCreateDto : ProgressNoteDto
    {
        public string Password { get; set; }
    }
}
