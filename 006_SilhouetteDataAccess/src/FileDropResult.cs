/*
 * Carries a message and a success flag reporting the outcome of a file drop.
 */
namespace Silhouette.DataAccess
{
  public class FileDropResult
  {
    public FileDropResult(string msg, bool isSuccess)
    {
      Message = msg;
      Success = isSuccess;
    }
    public string Message { get; set; }
    public bool Success { get; set; }
  }
}
