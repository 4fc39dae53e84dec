/*
 * Sends any error that ended the background work to ExceptionHandler.HandleException before the
 * base class raises the normal completion event.
 */
using System.ComponentModel;

namespace System.ComponentModel
{
  [ToolboxItem(false)]
  public class BackgroundWorker2 : BackgroundWorker
    {
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Error!= null)
            {
                PridaDex.ExceptionHandler.HandleException(e.Error);
            }

            base.OnRunWorkerCompleted(e);
        }
    }
}
