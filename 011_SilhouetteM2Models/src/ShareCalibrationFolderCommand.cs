/*
 * Carries one share flag, which is false unless set or passed to the constructor.
 */
namespace Silhouette.M2.Models
{
    public class ShareCalibrationFolderCommand
    {
        public ShareCalibrationFolderCommand()
        {
        }

        public ShareCalibrationFolderCommand(bool share)
        {
            this.Share = share;
        }

        public bool Share { get; set; }
    }
}
