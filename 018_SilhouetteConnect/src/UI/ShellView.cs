/*
 * Provides the base control for views hosted by a shell, along with the payload of the events the
 * shell broadcasts to them. ShellView converts the explicit IShellView lifecycle calls into
 * protected virtual hooks that subclasses override. It also exposes flags the shell can query,
 * such as whether the view can be locked or needs exit confirmation. Shell events enter through
 * IShellEventHandler.HandleEvent: the view handles the event itself, then passes it down its
 * control tree to every descendant that implements the interface.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Windows.Forms;
using Silhouette.Shared.Security;

namespace Silhouette.Connect.UI
{
    /// <summary>
    /// Read-only event payload; the constructor used decides IsTransient.
    /// </summary>
    public sealed class ShellEventDetails
    {
        /// <summary>
        /// Transient form: State is always false and IsTransient true, as with the SettingsChanged
        /// event raised after a sync.
        /// </summary>
        public ShellEventDetails(ShellEventType type, object data)
        {
            Type = type;
            State = false;
            Data = data;
            IsTransient = true;
        }

        /// <summary>
        /// Non-transient form, which carries an explicit State flag.
        /// </summary>
        public ShellEventDetails(ShellEventType type, bool state, object data)
        {
            Type = type;
            State = state;
            Data = data;
            IsTransient = false;
        }

        public ShellEventType Type { get; private set; }

        public bool State { get; private set; }

        public object Data { get; private set; }

        public bool IsTransient { get; private set; }
    }

    public class ShellView : UserControl, IShellView, IShellEventHandler
    {
        public ShellView()
        {
        }

        public IShell Shell { get; set; }

        public IButtonControl AcceptButton { get; set; }

        public IButtonControl CancelButton { get; set; }

        /// <summary>
        /// By default follows IsStaffUser for ClaimsPrincipal.Current; subclasses may override it.
        /// </summary>
        public virtual bool CanBeLocked => ClaimsPrincipal.Current.IsStaffUser();

        public virtual bool RequiresExitConfirmation => true;

        public virtual bool HasUnsavedChanges => false;

        protected virtual void OnDisplayingToUser(object obj)
        {
        }

        /// <summary>
        /// The explicit interface members keep the lifecycle calls off the public surface;
        /// subclasses override the matching On... hooks instead.
        /// </summary>
        void IShellView.DisplayingToUser(object obj)
        {
            OnDisplayingToUser(obj);
        }

        void IShellView.DisplayedToUser()
        {
            OnDisplayedToUser();
        }

        protected virtual void OnDisplayedToUser()
        {
        }

        void IShellView.HidingFromUser()
        {
            OnHidingFromUser();
        }

        protected virtual void OnHidingFromUser()
        {
        }

        void IShellView.LightboxDismissed()
        {
            OnLightboxDismissed();
        }

        protected virtual void OnLightboxDismissed()
        {
        }

        void IShellView.Removed()
        {
            OnRemoved();
        }

        public virtual bool CanShellClose()
        {
            return true;
        }

        protected virtual void OnRemoved()
        {
        }

        public event EventHandler TitleChanged;

        private string title;

        public string Title
        {
            get => title;
            set
            {
                // TitleChanged fires only on a real change, so assigning the same title twice
                // raises it once.
                if (title != value)
                {
                    title = value;
                    TitleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected virtual void OnSettingsUpdated()
        {
        }

        /// <summary>
        /// An override that skips the base call stops OnSettingsUpdated from running for
        /// SettingsChanged.
        /// </summary>
        protected virtual void OnHandleEvent(ShellEventDetails evt)
        {
            if (evt.Type == ShellEventType.SettingsChanged)
                OnSettingsUpdated();
        }

        void IShellEventHandler.HandleEvent(ShellEventDetails evt)
        {
            // The view handles the event before any of its descendants do.
            OnHandleEvent(evt);

            foreach (var ctrl in FindAllChildControls(this))
            {
                // A nested ShellView is handed the event here and then dispatches it to its own
                // subtree.
                if (ctrl is IShellEventHandler handler)
                    handler.HandleEvent(evt);
            }
        }

        /// <summary>
        /// Lazily yields each control before its own children, not descending into nested
        /// ShellViews, which dispatch to their own subtree.
        /// </summary>
        private IEnumerable<Control> FindAllChildControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;

                if (child is ShellView)
                    continue;

                foreach (var grandChild in FindAllChildControls(child))
                    yield return grandChild;
            }
        }
    }
}
