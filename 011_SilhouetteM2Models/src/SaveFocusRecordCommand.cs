/*
 * Carries one focus record string, which is null unless given to the constructor or set.
 */
namespace Silhouette.M2.Models
{
    public class SaveFocusRecordCommand
    {
        public SaveFocusRecordCommand()
        {
        }

        public SaveFocusRecordCommand(string focusRecord)
        {
            this.FocusRecord = focusRecord;
        }

        public string? FocusRecord { get; set; }
    }
}
