/*
 * A single-method contract for receiving the events that the shell fires.
 */
namespace Silhouette.Connect.UI;

public interface IShellEventHandler
{
    void HandleEvent(ShellEventDetails evt);
}
