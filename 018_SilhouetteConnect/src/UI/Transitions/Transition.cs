using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Transitions
{
    /// <summary>
    /// Animates properties of objects from their current values to the values given to add, over the timing of the
    /// transition type. It runs on a UI timer, so properties of controls are set on the thread that called run.
    /// </summary>
    public class Transition
    {
        private const int TimerInterval = 15;

        /// <summary>
        /// Shared by all transitions and filled once by the static constructor. Lookup is by exact
        /// property type, so a property of any other type cannot be added.
        /// </summary>
        private static readonly Dictionary<Type, IManagedType> ManagedTypes = new Dictionary<Type, IManagedType>();

        private readonly ITransitionType transitionType;
        private readonly List<TransitionedProperty> properties = new List<TransitionedProperty>();
        private readonly Stopwatch stopwatch = new Stopwatch();
        private Timer timer;

        static Transition()
        {
            Register(new ManagedType_Int());
            Register(new ManagedType_Float());
            Register(new ManagedType_Double());
            Register(new ManagedType_Color());
            Register(new ManagedType_String());
        }

        public Transition(ITransitionType transitionType)
        {
            this.transitionType = transitionType ?? throw new ArgumentNullException(nameof(transitionType));
        }

        /// <summary>
        /// Raised once every property has reached its destination value.
        /// </summary>
        public event EventHandler<Args> TransitionCompletedEvent;

        public void add(object target, string strPropertyName, object destinationValue)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            // Only public properties are found. A name declared more than once, as with a hiding
            // property, throws AmbiguousMatchException.
            PropertyInfo propertyInfo = target.GetType().GetProperty(strPropertyName)
                ?? throw new ArgumentException($"'{strPropertyName}' is not a property of {target.GetType()}.", nameof(strPropertyName));

            if (!ManagedTypes.TryGetValue(propertyInfo.PropertyType, out IManagedType managedType))
            {
                throw new NotSupportedException($"Properties of type {propertyInfo.PropertyType} cannot be transitioned.");
            }

            if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
            {
                throw new ArgumentException($"'{strPropertyName}' must be readable and writable.", nameof(strPropertyName));
            }

            // destinationValue must be of the property's type. It is stored unchecked and set as
            // is on the last tick.
            properties.Add(new TransitionedProperty(target, propertyInfo, managedType, destinationValue));
        }

        public void run()
        {
            // Start values are read at run, not at add, so changes made between the two are taken
            // as the start.
            foreach (TransitionedProperty property in properties)
            {
                property.StartValue = property.ManagedType.copy(property.PropertyInfo.GetValue(property.Target, null));
            }

            stopwatch.Restart();
            // A Windows Forms timer, so ticks run on the thread that called run, which needs a
            // message loop. 15 ms gives about 66 ticks a second.
            timer = new Timer { Interval = TimerInterval };
            timer.Tick += OnTimerTick;
            timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Progress comes from the stopwatch rather than a tick count, so late ticks do not
            // slow the animation.
            transitionType.onTimer((int)stopwatch.ElapsedMilliseconds, out double percentage, out bool completed);

            foreach (TransitionedProperty property in properties)
            {
                // The last tick sets the exact destination, so rounding in the interpolation never
                // leaves a property short.
                object value = completed
                    ? property.DestinationValue
                    : property.ManagedType.getIntermediateValue(property.StartValue, property.DestinationValue, percentage);
                property.PropertyInfo.SetValue(property.Target, value, null);
            }

            // The timer is stopped and cleared before the event, so a handler that calls run again
            // does not leave two timers ticking.
            if (completed)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
                stopwatch.Stop();
                TransitionCompletedEvent?.Invoke(this, new Args());
            }
        }

        private static void Register(IManagedType managedType)
        {
            // A later registration for the same type replaces the earlier one.
            ManagedTypes[managedType.getManagedType()] = managedType;
        }

        /// <summary>
        /// Arguments of <see cref="TransitionCompletedEvent"/>.
        /// </summary>
        public class Args : EventArgs
        {
        }

        private sealed class TransitionedProperty
        {
            public TransitionedProperty(object target, PropertyInfo propertyInfo, IManagedType managedType, object destinationValue)
            {
                Target = target;
                PropertyInfo = propertyInfo;
                ManagedType = managedType;
                DestinationValue = destinationValue;
            }

            public object Target { get; }

            public PropertyInfo PropertyInfo { get; }

            public IManagedType ManagedType { get; }

            public object DestinationValue { get; }

            public object StartValue { get; set; }
        }
    }
}
