/*
 * Hosts one child control at a time and animates the swap when a new child is assigned. Setting
 * Child calls TransitionTo, which disables the old and new children and adds the new one. It then
 * places the new child in a start position chosen by TransitionEffect and runs an ease-in-ease-out
 * Transition on Left, Top, Width or Height. When the animation completes, or at once if there is
 * none, FireChildChangedEvents removes the old child, re-enables the new one and raises
 * ChildRemoved and then ChildAdded. HandleBoundsChange insets the current child by InnerPadding
 * whenever the panel resizes or the padding changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.UI.Transitions;

namespace Silhouette.Connect.UI
{
    /// <summary>
    /// Carries the control that was added to or removed from the panel.
    /// </summary>
    public class TransitionEventArgs : EventArgs
    {
        public TransitionEventArgs(Control child)
        {
            Child = child;
        }

        public Control Child { get; set; }
    }

    public class TransitionPanel : Control
    {
        public TransitionPanel()
        {
            // without having this style, our transparent background becomes opaque
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            TabStop = false;
        }

        /// <summary>
        /// Effect used for the next swap; None makes swaps immediate.
        /// </summary>
        private TransitionEffect transitionEffect = TransitionEffect.ScrollLeft;
        /// <summary>
        /// Gap kept on every side of the child. Example: 28 on a 400x300 panel gives child bounds
        /// (28, 28, 344, 244).
        /// </summary>
        private int innerPadding = 28;
        /// <summary>
        /// The outgoing child, held only until FireChildChangedEvents removes it.
        /// </summary>
        private Control previousChild;
        private Control currentChild;
        /// <summary>
        /// Set true just before an animated swap starts and false after its completion handler has
        /// raised the change events.
        /// </summary>
        private bool transitionRunning;

        public event EventHandler<TransitionEventArgs> ChildRemoved;
        public event EventHandler<TransitionEventArgs> ChildAdded;

        public TransitionEffect TransitionEffect
        {
            get { return transitionEffect; }
            set { transitionEffect = value; }
        }

        public bool TransitionRunning
        {
            get { return transitionRunning; }
            set { transitionRunning = value; }
        }

        public Control Child
        {
            get { return currentChild; }
            set
            {
                // Assigning the current control again does nothing; assigning null removes the
                // current child.
                if (currentChild != value)
                    TransitionTo(value);
            }
        }

        public int InnerPadding
        {
            get { return innerPadding; }
            set
            {
                if (innerPadding != value)
                {
                    innerPadding = value;
                    HandleBoundsChange();
                }
            }
        }

        private void HandleBoundsChange()
        {
            if (currentChild != null)
            {
                var rectangle = ClientRectangle;
                // A negative inflate shrinks the rectangle by the padding on each side.
                rectangle.Inflate(-innerPadding, -innerPadding);
                currentChild.Bounds = rectangle;
            }
        }

        private void TransitionTo(Control newChild)
        {
            previousChild = currentChild;
            currentChild = newChild;

            // Both children are disabled so neither takes input while it moves.
            if (currentChild != null) currentChild.Enabled = false;

            if (previousChild != null) previousChild.Enabled = false;

            // With no new child, the old one is removed at once and no animation runs.
            if (currentChild == null)
            {
                FireChildChangedEvents();
            }
            else if ((previousChild != null) && (TransitionEffect != TransitionEffect.None))
            {
                // Animation happens only when there is an old child to move away from and an
                // effect is set, so the first child always appears at once.
                var t = new Transition(new TransitionType_EaseInEaseOut(500));
                t.TransitionCompletedEvent += TransitionIn_Completed;

                // The new child is added before its bounds and z-order are set, because
                // SetChildIndex needs it to be in Controls.
                Controls.Add(currentChild);

                var setZ = true;

                switch (TransitionEffect)
                {
                    case TransitionEffect.ScrollLeft:
                        // ScrollLeft on a 400x300 panel with padding 28: the new child starts at
                        // Left 400 with width 344 and moves to Left 0, while the old child moves
                        // to Left -400.
                        currentChild.Bounds = new Rectangle(Width, innerPadding, Width - 2 * innerPadding, Height - 2 * innerPadding);
                        t.add(previousChild, "Left", -Width);
                        t.add(currentChild, "Left", 0);
                        break;
                    case TransitionEffect.ScrollRight:
                        currentChild.Bounds = new Rectangle(-Width + innerPadding, innerPadding, Width - 2 * innerPadding, Height - 2 * innerPadding);
                        t.add(previousChild, "Left", Width);
                        t.add(currentChild, "Left", 0);
                        break;
                    case TransitionEffect.ScrollUp:
                        currentChild.Bounds = new Rectangle(innerPadding, Height + innerPadding, Width - 2 * innerPadding, Height - 2 * innerPadding);
                        t.add(previousChild, "Top", -Height);
                        t.add(currentChild, "Top", 0);
                        break;
                    case TransitionEffect.ScrollDown:
                        currentChild.Bounds = new Rectangle(innerPadding, -Height - innerPadding, Width - 2 * innerPadding, Height - 2 * innerPadding);
                        t.add(previousChild, "Top", Height);
                        t.add(currentChild, "Top", 0);
                        break;
                    case TransitionEffect.SlideUp:
                        // The slide effects use full-panel bounds with no padding; SlideUp moves
                        // only the new child, which rises over the old one.
                        currentChild.Bounds = new Rectangle(0, Height, Width, Height);
                        t.add(currentChild, "Top", 0);
                        break;
                    case TransitionEffect.SlideDown:
                        // SlideDown puts the new child in place underneath and moves the old one
                        // down to reveal it, so the z-order is left unchanged.
                        currentChild.Bounds = new Rectangle(0, 0, Width, Height);
                        t.add(previousChild, "Top", Height);
                        setZ = false;
                        break;
                    case TransitionEffect.Grow:
                        // Grow starts as a 1x1 box at the centre, e.g. (200,150) on a 400x300
                        // panel, and expands to fill the whole panel.
                        currentChild.Bounds = new Rectangle(Width / 2, Height / 2, 1, 1);
                        t.add(currentChild, "Top", 0);
                        t.add(currentChild, "Left", 0);
                        t.add(currentChild, "Height", Height);
                        t.add(currentChild, "Width", Width);
                        setZ = true;
                        break;
                    case TransitionEffect.Shrink:
                        // Shrink collapses the old child toward the centre, uncovering the new
                        // child behind it.
                        currentChild.Bounds = new Rectangle(0, 0, Width, Height);
                        t.add(previousChild, "Top", Height / 2);
                        t.add(previousChild, "Left", Width / 2);
                        t.add(previousChild, "Height", 1);
                        t.add(previousChild, "Width", 1);
                        setZ = false;
                        break;

                    default:
                        // Any other effect value throws, after the new child has already been
                        // added to Controls.
                        throw new NotImplementedException();
                }

                if (setZ)
                    Controls.SetChildIndex(currentChild, 0);

                TransitionRunning = true;
                t.run();
            }
            else
            {
                // Immediate path, taken when there is no old child or the effect is None: the
                // child is placed inset by the padding and the events fire at once.
                Controls.Add(currentChild);
                currentChild.Bounds = new Rectangle(innerPadding, innerPadding, Width - 2 * innerPadding, Height - 2 * innerPadding);
                FireChildChangedEvents();
            }
        }

        private void FireChildChangedEvents()
        {
            EventHandler<TransitionEventArgs> evt;
            // Removal is always reported before addition.
            if (previousChild != null)
            {
                previousChild.Enabled = false;
                Controls.Remove(previousChild);
                evt = ChildRemoved;
                evt?.Invoke(this, new TransitionEventArgs(previousChild));
                // Cleared so that a later call does not remove or report the same control again.
                previousChild = null;
            }

            if (currentChild != null)
            {
                // Re-enables the child that TransitionTo disabled.
                currentChild.Enabled = true;
                evt = ChildAdded;
                evt?.Invoke(this, new TransitionEventArgs(currentChild));
            }
        }

        private void TransitionIn_Completed(object sender, Transition.Args e)
        {
            FireChildChangedEvents();
            // Cleared only after the events fire, so handlers still see the transition as running.
            TransitionRunning = false;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Reapplies the padding inset to the current child after every resize.
            HandleBoundsChange();
        }
    }
}
