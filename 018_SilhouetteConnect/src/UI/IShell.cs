/*
 * Declares the shell contract: showing lightboxes with typed results, and moving between views
 * with an optional transition or result. It also exits the application, resolves services by type,
 * and broadcasts events, including refiring non-transient events to one handler.
 */
namespace Silhouette.Connect.UI;

public interface IShell
{
    TReturnType ShowLightbox<TReturnType>(IShellView view, LightboxStyle style);
    
    // Move to View
    void MoveToView(IShellView view);
    void MoveToView(IShellView view, TransitionEffect effect);
    void MoveToPreviousView();
    void MoveToPreviousView(object result);
    void MoveToLoginView();

    // Application Methods
    void ExitApplication();

    TService GetService<TService>() where TService : class;

    void FireEvent(ShellEventDetails evt);
    void RefireNonTransientEvents(IShellEventHandler iShellEventHandler);
}
