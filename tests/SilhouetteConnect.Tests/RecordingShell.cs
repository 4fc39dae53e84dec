using System;
using System.Collections.Generic;
using Silhouette.Connect.UI;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// A shell that records what views ask of it.
    /// </summary>
    internal sealed class RecordingShell : IShell
    {
        public int ExitCount { get; private set; }

        public List<object> PreviousViewResults { get; } = new List<object>();

        /// <summary>
        /// A lightbox shows nothing here and answers with the default of its return type.
        /// </summary>
        public TReturnType ShowLightbox<TReturnType>(IShellView view, LightboxStyle style) => default;

        /// <summary>
        /// The views under test are not expected to move to another view, so such a move throws and
        /// fails the test.
        /// </summary>
        public void MoveToView(IShellView view) => throw new NotSupportedException();

        public void MoveToView(IShellView view, TransitionEffect effect) => throw new NotSupportedException();

        /// <summary>
        /// A move back without a result is recorded as null.
        /// </summary>
        public void MoveToPreviousView() => PreviousViewResults.Add(null);

        public void MoveToPreviousView(object result) => PreviousViewResults.Add(result);

        public void MoveToLoginView() => throw new NotSupportedException();

        public void ExitApplication() => ExitCount++;

        public TService GetService<TService>() where TService : class => null;

        public void FireEvent(ShellEventDetails evt)
        {
        }

        public void RefireNonTransientEvents(IShellEventHandler iShellEventHandler)
        {
        }
    }
}
