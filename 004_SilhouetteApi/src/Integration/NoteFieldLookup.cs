/*
 * One selectable lookup option: display text and an optional code.
 */
namespace Silhouette.Api.Integration
{
    public class NoteFieldLookup
    {
        public string Text { get; set; }
        public string Code { get; set; }
    }
}
