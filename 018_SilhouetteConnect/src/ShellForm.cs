/*
 * Hosts a stack of shell views inside one transition panel and layers modal lightbox dialogs over
 * it. Forward moves push a view and its entering effect onto parallel stacks, and backward moves
 * pop both and animate with the inverse effect, so the two stacks stay the same depth.
 * Non-transient shell events are cached by type and replayed to a view as it is displayed, while
 * every fired event is broadcast to all stacked views and open lightboxes. A lightbox holding an
 * ApplicationHideView is kept apart from the others: it sits above them, takes over the form's
 * accept and cancel handling, and disables them while it is up. Closing the form is refused while
 * lightboxes are open, and otherwise the current view may veto it or ask the user to confirm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.UI;
using Silhouette.Common.EventAggregation;
using Silhouette.Connect.UI.Views;
using System.Windows.Forms;
using Silhouette.Synchronisation;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect
{
    /// <summary>
    /// Holds the titlebar and hosts the <see cref="IShellView"/>s that are static pages presented to the user to move between the main
    /// concepts of the application.
    /// </summary>
    public class ShellForm : Form, IShell, ILightboxHost, IListener<OnlineLoginStartedEvent>
    {
        private readonly IShellView initialView;
        private readonly IAuthenticationManagerFactory authenticationManagerFactory;
        private readonly IEventAggregator eventAggregator;
        private IShellView currentView;

        /// <summary>
        /// Last non-transient event of each type, replayed by RefireNonTransientEvents. It is
        /// seeded so that a ScannerPresent state of false is replayed even before any scanner event
        /// has been fired.
        /// </summary>
        private readonly Dictionary<ShellEventType, ShellEventDetails> cachedStates = new Dictionary<ShellEventType, ShellEventDetails>
        {
            { ShellEventType.ScannerPresent, new ShellEventDetails( ShellEventType.ScannerPresent, false, null ) } 
        };

        /// <summary>
        /// Pushed and popped together with effects. The top entry is the current view, and a popped
        /// view is disposed in TransitionPanel1_ChildRemoved because it is no longer in here.
        /// </summary>
        private readonly Stack<IShellView> views = new Stack<IShellView>();
        /// <summary>
        /// Holds the effect used to enter the matching view in views, so going back can run its
        /// inverse.
        /// </summary>
        private readonly Stack<TransitionEffect> effects = new Stack<TransitionEffect>();
        /// <summary>
        /// Open lightboxes in opening order, with the last one topmost. That last entry hosts
        /// nested lightboxes and receives default button presses. The hide view is never stored
        /// here.
        /// </summary>
        private readonly List<ILightbox> lightboxDialogs = new List<ILightbox>();

        /// <summary>
        /// Nesting depth of DisableUserInteraction calls on this host; the panel is re-enabled only
        /// when the depth returns to zero.
        /// </summary>
        private int disableCount;
        /// <summary>
        /// Set by ExitApplication so that OnClosing skips the current view's CanShellClose veto;
        /// OnClosing clears it after every attempt.
        /// </summary>
        private bool canExitApplication;
        /// <summary>
        /// Lightbox showing an ApplicationHideView, or null. It is set in ShowLightbox and cleared
        /// when its control is removed in RemoveChildControl.
        /// </summary>
        private ILightbox hideView;

        private IContainer components;
        private TransitionPanel transitionPanel1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellForm"/> class.
        /// </summary>
        /// <param name="initialView">The initial <see cref="T:IShellView"/> to be shown by the shell.</param>
        /// <param name="authenticationManagerFactory">The factory to create the <see cref="IAuthenticationManager"/> instance.</param>
        /// <param name="eventAggregator">The event aggregator to be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="initialView"/> or <paramref name="eventAggregator"/> is null.</exception>
        public ShellForm(IShellView initialView, IAuthenticationManagerFactory authenticationManagerFactory, IEventAggregator eventAggregator)
        {
            this.initialView = initialView ?? throw new ArgumentNullException("initialView");
            this.authenticationManagerFactory = authenticationManagerFactory;
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException("eventAggregator");

            InitializeComponent();

            // These buttons are registered as the form's accept and cancel buttons, and their
            // clicks are forwarded by HandleDefaultButtonClick to the topmost surface's own
            // buttons.
            var acceptButton = new Button();
            acceptButton.Click += (o, e) => HandleDefaultButtonClick(true);
            AcceptButton = acceptButton;
            var cancelButton = new Button();
            cancelButton.Click += (o, e) => HandleDefaultButtonClick(false);
            CancelButton = cancelButton;

            this.eventAggregator.Subscribe<OnlineLoginStartedEvent>(this);
        }

        /// <summary>
        /// Chooses the target by priority: the hide view first, then the most recently opened
        /// lightbox, then the current view. If the chosen target has a null button, nothing
        /// happens, and lower layers are not tried. For example, with one lightbox open and no hide
        /// view, a cancel press clicks that lightbox's CancelButton even when the current view has
        /// one.
        /// </summary>
        private void HandleDefaultButtonClick(bool isAcceptButton)
        {
            IButtonControl button;
            if (hideView != null)
            {
                button = isAcceptButton ? hideView.AcceptButton : hideView.CancelButton;
            }
            else
            {
                var lightboxDialog = lightboxDialogs.LastOrDefault();
                if (lightboxDialog != null)
                {
                    button = isAcceptButton ? lightboxDialog.AcceptButton : lightboxDialog.CancelButton;
                }
                else
                {
                    button = isAcceptButton ? currentView.AcceptButton : currentView.CancelButton;
                }
            }

            if (button != null)
            {
                button.PerformClick();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Resize"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The hide view is not in lightboxDialogs, so it is notified separately from the other
            // lightboxes.
            hideView?.ParentSizeChanged();
            foreach (ILightbox dialog in lightboxDialogs)
            {
                dialog.ParentSizeChanged();
            }
        }

        /// <summary>
        /// Raises the System.Windows.Forms.Form.Closing event.
        /// </summary>
        /// <param name="e">A System.ComponentModel.CancelEventArgs that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Any open lightbox refuses the close outright, without prompting.
            if (lightboxDialogs.Any())
            {
                e.Cancel = true;
            }
            else if (currentView != null)
            {
                // The view's veto is ignored only for a close started by ExitApplication.
                if (!canExitApplication && !currentView.CanShellClose())
                {
                    e.Cancel = true;
                }

                if (!e.Cancel)
                {
                    // This prompt still runs after ExitApplication, so unsaved changes can cancel
                    // even that close.
                    bool exitConfirmed = AskUserIfApplicationShouldExit(this, Resources.AppCloseMsgHasChanges, Resources.ExitApplication, Resources.Exit);
                    if (!exitConfirmed)
                    {
                        e.Cancel = true;
                    }
                }
            }

            // Cleared whether or not the close went ahead, so the override covers only one
            // attempt.
            canExitApplication = false;

            base.OnClosing(e);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the System.Windows.Forms.Control and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns true without prompting unless the current view both requires exit confirmation
        /// and has unsaved changes. In that case it returns the user's answer to a question box
        /// that uses the given texts and a Cancel button. It needs currentView to be set.
        /// </summary>
        internal bool AskUserIfApplicationShouldExit(Control parent, string messageIfViewHasChanges, string dialogCaption, string dialogDoneButton)
        {
            bool exitConfirmed = true;

            if (currentView.RequiresExitConfirmation && currentView.HasUnsavedChanges)
            {
                exitConfirmed =
                    parent.QuestionPromptMessageBox(messageIfViewHasChanges, dialogCaption, dialogDoneButton, Resources.Cancel);
            }

            return exitConfirmed;
        }

        /// <summary>
        /// The initial view is pushed only once the form is shown. It uses no effect and becomes
        /// the bottom of the stack.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            ((IShell)this).MoveToView(initialView);
        }

        /// <summary>
        /// Raised when a view becomes the panel's child. This is the DisplayedToUser notice, which
        /// is separate from the DisplayingToUser call made in MoveToView_Internal.
        /// </summary>
        private void TransitionPanel1_ChildAdded(object sender, TransitionEventArgs e)
        {
            ((IShellView)e.Child).DisplayedToUser();
        }

        /// <summary>
        /// Views still on the stack were only covered by a forward move and are kept for returning
        /// to. Views no longer on the stack were popped, so they get Removed and are disposed.
        /// </summary>
        private void TransitionPanel1_ChildRemoved(object sender, TransitionEventArgs e)
        {
            IShellView view = (IShellView)e.Child;

            view.Shell = null;

            if (!views.Contains(view))
            {
                view.Removed();
                e.Child.Dispose();
            }
        }

        /// <summary>
        /// Closes lightboxes, then pops until the current view is a TViewType. Element 1 is the
        /// view about to become current, and its display notice is suppressed unless it is the
        /// target type. For example, with Search on top of Patient on top of a LoginView, the first
        /// pop shows Patient silently and the second pop shows the LoginView with
        /// DisplayingToUser(null) and replays cached events.
        /// </summary>
        private void PopToPreviousViewOfType<TViewType>() where TViewType : class
        {
            ClosePopupDialogs();
            do
            {
                var avoidNotifyingViewOfDisplay = views.Count > 1 && views.ElementAt(1) as TViewType == null;
                MoveToPreviousView_Internal(null, avoidNotifyingViewOfDisplay);
            } while (currentView != null && currentView as TViewType == null);
        }

        TReturnType IShell.ShowLightbox<TReturnType>(IShellView view, LightboxStyle style)
        {
            // Each new lightbox is hosted by the one beneath it, or by the form when no lightboxes
            // are open.
            ILightboxHost host = lightboxDialogs.LastOrDefault();
            if (host == null)
            {
                host = this;
            }

            var popup = new Lightbox<TReturnType>(host, view, style);

            // Recording hideView before showing keeps this popup out of lightboxDialogs and puts
            // its control in front in AddChildControl.
            if (view is ApplicationHideView)
            {
                hideView = popup;
            }
            return ShowLightbox<TReturnType>(popup);
        }

        /// <summary>
        /// Blocks in ShowDialog until the lightbox is dismissed, then casts its result to
        /// TReturnType. The finally removes the popup from the list, which does nothing for the
        /// hide view, and tells the current view the lightbox is gone even if ShowDialog throws.
        /// </summary>
        private TReturnType ShowLightbox<TReturnType>(ILightbox popup)
        {
            TReturnType result = default;

            try
            {
                if (!ReferenceEquals(popup, hideView))
                {
                    lightboxDialogs.Add(popup);

                    // A dialog opened behind an active hide view starts with interaction disabled,
                    // and RemoveChildControl re-enables it later.
                    if (hideView != null)
                    {
                        popup.DisableUserInteraction();
                    }
                }

                result = (TReturnType)popup.ShowDialog();
            }
            finally
            {
                lightboxDialogs.Remove(popup);

                if (currentView != null)
                {
                    currentView.LightboxDismissed();
                }
            }

            return result;
        }

        void IShell.MoveToView(IShellView view)
        {
            ((IShell)this).MoveToView(view, TransitionEffect.None);
        }

        void IShell.MoveToView(IShellView view, TransitionEffect effect)
        {
            // The effect is set before the child is swapped so the forward animation uses it.
            transitionPanel1.TransitionEffect = effect;
            views.Push(view);
            effects.Push(effect);

            MoveToView_Internal(view, null, false);
        }

        void IShell.MoveToLoginView()
        {

            // Logs out through a newly created authentication manager before navigating.
            IAuthenticationManager authManager = authenticationManagerFactory.Create();
            authManager.Logout();

            // If the login view is already current, only the lightboxes are closed; otherwise the
            // shell pops back to the nearest LoginView.
            if (currentView is LoginView)
            {
                ClosePopupDialogs();
            }
            else
            {
                PopToPreviousViewOfType<LoginView>();
            }
        }

        void IShell.MoveToPreviousView()
        {
            ((IShell)this).MoveToPreviousView(null);
        }

        void IShell.MoveToPreviousView(object result)
        {
            MoveToPreviousView_Internal(result, false);
        }

        /// <summary>
        /// Needs at least two views on the stack, because Peek must find the view beneath the
        /// popped one. The result is passed to that view's DisplayingToUser. For example, a view
        /// entered with ScrollLeft leaves with ScrollRight.
        /// </summary>
        private void MoveToPreviousView_Internal(object result, bool avoidNotifyingViewOfDisplay)
        {
            var effect = effects.Pop();
            transitionPanel1.TransitionEffect = FindInverseEffect(effect);
            views.Pop();

            MoveToView_Internal(views.Peek(), result, avoidNotifyingViewOfDisplay);
        }

        /// <summary>
        /// Maps each effect to its opposite, and None to itself. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private TransitionEffect FindInverseEffect(TransitionEffect effect)
        {
            switch (effect)
            {
                case TransitionEffect.None:
                    return TransitionEffect.None;
                case TransitionEffect.ScrollLeft:
                    return TransitionEffect.ScrollRight;
                case TransitionEffect.ScrollRight:
                    return TransitionEffect.ScrollLeft;
                case TransitionEffect.ScrollUp:
                    return TransitionEffect.ScrollDown;
                case TransitionEffect.ScrollDown:
                    return TransitionEffect.ScrollUp;
                case TransitionEffect.SlideUp:
                    return TransitionEffect.SlideDown;
                case TransitionEffect.SlideDown:
                    return TransitionEffect.SlideUp;
                case TransitionEffect.Shrink:
                    return TransitionEffect.Grow;
                case TransitionEffect.Grow:
                    return TransitionEffect.Shrink;
                default:
                    throw new ArgumentOutOfRangeException("effect");
            }
        }

        /// <summary>
        /// For a view titled Search, the caption becomes "SilhouetteConnect - Search". A null or
        /// empty title leaves just the application name.
        /// </summary>
        private void UpdateTitlebar()
        {
            Text = "SilhouetteConnect";

            if (currentView != null && currentView.Title != null && currentView.Title != string.Empty)
            {
                Text += " - " + currentView.Title;
            }
        }

        private void View_TitleChanged(object sender, EventArgs e)
        {
            UpdateTitlebar();
        }

        /// <summary>
        /// Attaches the shell, sets padding, hides and unsubscribes the old view, swaps the panel
        /// child, then subscribes the new view. Unless suppressed, it then calls DisplayingToUser
        /// and replays the cached states.
        /// </summary>
        private void MoveToView_Internal(IShellView view, object obj, bool avoidNotifyingViewOfDisplay)
        {
            view.Shell = this;

            // Exact type comparison, so only WebBrowserPage itself gets zero padding and
            // subclasses get 10.
            if (view.GetType() == typeof(WebBrowserPage))
            {
                transitionPanel1.InnerPadding = 0;
            }
            else
            {
                transitionPanel1.InnerPadding = 10;
            }

            if (currentView != null)
            {
                currentView.HidingFromUser();
                // Unsubscribing keeps a hidden view's title changes out of the caption, so only
                // the current view holds a subscription.
                currentView.TitleChanged -= View_TitleChanged;
            }

            currentView = view;
            transitionPanel1.Child = (Control)view;
            UpdateTitlebar();

            view.TitleChanged += View_TitleChanged;

            if (!avoidNotifyingViewOfDisplay)
            {
                view.DisplayingToUser(obj);
                ((IShell)this).RefireNonTransientEvents(view as IShellEventHandler);
            }

        }

        void IShell.ExitApplication()
        {
            // Closing lightboxes is needed because any entry left in lightboxDialogs makes
            // OnClosing cancel.
            canExitApplication = true;
            ClosePopupDialogs();
            Close();
        }

        /// <summary>
        /// Builds a new service on every call, using the machine settings sync URL and the proxy
        /// URL only when the proxy is enabled. Any TService other than the two handled types gets
        /// the null object cast to it.
        /// </summary>
        TService IShell.GetService<TService>()
        {
            object service = null;

            MachineSettings hostConfig = MachineSettings.Instance;
            string proxyUrl = hostConfig.ProxyEnabled ? hostConfig.ProxyUrl : null;

            if (typeof(IPatientSearch) == typeof(TService))
            {
                service = new PatientSearch(hostConfig.SyncUrl, proxyUrl, false, 0, authenticationManagerFactory.Create());
            }
            else if (typeof(IServiceCheck) == typeof(TService))
            {
                service = new ServiceCheck(hostConfig.SyncUrl, proxyUrl);
            }
            return (TService)service;
        }

        void IShell.FireEvent(ShellEventDetails evt)
        {
            // A non-transient event replaces any cached event of the same type.
            if (!evt.IsTransient)
            {
                cachedStates[evt.Type] = evt;
            }

            // Delivered to every stacked view that handles events, including covered ones, from
            // the top of the stack down.
            foreach (IShellView v in views)
            {
                if (v is IShellEventHandler shellView)
                {
                    shellView.HandleEvent(evt);
                }
            }

            // Iterates over a copy so that handlers which open or close lightboxes do not change
            // the list being enumerated. The hide view is not in the list, so it gets no events.
            var popups = new List<ILightbox>(lightboxDialogs);
            foreach (ILightbox popup in popups)
            {
                popup.HandleEvent(evt);
            }
        }

        /// <summary>
        /// Replays every cached state, then repeats with only the entries whose State or Data
        /// changed during the last pass, since handlers may fire events that update cachedStates.
        /// It stops after a pass that changes nothing. For example, if replaying ScannerPresent
        /// makes a handler fire a new non-transient event, the second pass replays just that event,
        /// and a third pass with no changes ends the loop.
        /// </summary>
        void IShell.RefireNonTransientEvents(IShellEventHandler eh)
        {
            var differences = new Dictionary<ShellEventType, ShellEventDetails>(cachedStates);
            var previous = new Dictionary<ShellEventType, ShellEventDetails>(cachedStates);
            do
            {
                foreach (var cachedState in differences)
                {
                    eh.HandleEvent(cachedState.Value);
                }

                var newDifferences = new Dictionary<ShellEventType, ShellEventDetails>();

                foreach (var cachedState in cachedStates)
                {
                    if (!previous.ContainsKey(cachedState.Key) ||
                        previous[cachedState.Key].State != cachedState.Value.State ||
                        previous[cachedState.Key].Data != cachedState.Value.Data)
                    {
                        newDifferences.Add(cachedState.Key, cachedState.Value);
                    }
                }

                differences = newDifferences;
                previous = new Dictionary<ShellEventType, ShellEventDetails>(cachedStates);
            } while (differences.Count > 0);
        }

        /// <summary>
        /// Asks each lightbox to close. The hide view is not in this list, so it stays open.
        /// </summary>
        private void ClosePopupDialogs()
        {
            foreach (ILightbox popup in lightboxDialogs)
            {
                popup.Close();
            }
        }

        void ILightboxHost.EnableUserInteraction()
        {
            // Clamped at zero so that an extra enable cannot leave the count negative.
            if (--disableCount <= 0)
            {
                transitionPanel1.Enabled = true;
                disableCount = 0;
            }

            // The top view is focused whenever any view exists, even if interaction is still
            // disabled.
            if (views.Any())
            {
                var currentControl = views.Peek() as Control;
                currentControl?.Focus();
            }
        }

        void ILightboxHost.DisableUserInteraction()
        {
            // Only the first of nested disables turns the panel off.
            if (disableCount++ == 0)
            {
                transitionPanel1.Enabled = false;
            }
        }

        /// <summary>
        /// Lightbox controls are added to the form above the panel, and z-order index 0 is the
        /// front. The hide view goes to the front and disables every listed lightbox. Any other
        /// lightbox goes just behind the hide view, for example to index 1 when the hide view is at
        /// 0, or to the front when there is no hide view.
        /// </summary>
        void ILightboxHost.AddChildControl(Control child)
        {
            Controls.Add(child);

            if (ReferenceEquals(child, hideView))
            {
                Controls.SetChildIndex(child, 0);

                foreach (ILightbox dialog in lightboxDialogs)
                {
                    dialog.DisableUserInteraction();
                }
            }
            else
            {
                int newIndex = 0;
                if (hideView != null)
                {
                    newIndex = Controls.IndexOf((Control)hideView) + 1;
                }

                Controls.SetChildIndex(child, newIndex);
            }
        }

        void ILightboxHost.RemoveChildControl(Control child)
        {
            Controls.Remove(child);

            // Removing the hide view re-enables each listed lightbox, matching the disables made
            // when it was added or when a dialog opened behind it.
            if (ReferenceEquals(child, hideView))
            {
                hideView = null;

                foreach (ILightbox dialog in lightboxDialogs)
                {
                    dialog.EnableUserInteraction();
                }
            }
        }

        /// <summary>
        /// Any other active control gets a full-screen blocking login lightbox over the current
        /// screen, and its int result is ignored.
        /// </summary>
        void IListener<OnlineLoginStartedEvent>.Handle(OnlineLoginStartedEvent receivedEvent)
        {
            // If someone is already logged in they will be in the login view already and no need to pop it
            // Could happen if they logged in and then logged out without completing or opening another
            if (!(ActiveControl is LoginView))
            {
                // Lightboxes will block on showdialog, so ensure it is invoked on the main thread and let the call stack continue
                BeginInvoke(new Action(() => ((IShell)this).ShowLightbox<int>(new LoginBlockingView(authenticationManagerFactory.Create(), eventAggregator), LightboxStyle.FullScreen)));
            }
        }

        /// <summary>
        /// The panel fills the form and reports child changes to this form. Its starting ScrollLeft
        /// effect is replaced by the first MoveToView call, and the form opens maximized.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ShellForm));
            transitionPanel1 = new TransitionPanel();
            SuspendLayout();

            transitionPanel1.Child = null;
            transitionPanel1.Dock = DockStyle.Fill;
            transitionPanel1.InnerPadding = 10;
            transitionPanel1.Location = new Point(0, 0);
            transitionPanel1.Margin = new Padding(0);
            transitionPanel1.Name = "transitionPanel1";
            transitionPanel1.Size = new Size(1016, 732);
            transitionPanel1.TabIndex = 2;
            transitionPanel1.TabStop = false;
            transitionPanel1.Text = "transitionPanel1";
            transitionPanel1.TransitionEffect = TransitionEffect.ScrollLeft;
            transitionPanel1.TransitionRunning = false;
            transitionPanel1.ChildRemoved += TransitionPanel1_ChildRemoved;
            transitionPanel1.ChildAdded += TransitionPanel1_ChildAdded;

            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.White;
            ClientSize = new Size(1016, 732);
            Controls.Add(transitionPanel1);
            Font = new Font("Verdana", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ForeColor = Color.Black;
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            Name = "ShellForm";
            Text = "SilhouetteConnect";
            WindowState = FormWindowState.Maximized;
            ResumeLayout(false);
        }
    }
}
