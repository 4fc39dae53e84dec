using System;

namespace Silhouette.Common.EventAggregation
{
    /// <summary>
    /// Controls the invocation of some code on another thread.
    /// </summary>
    public interface IDispatcher
    {       
        /// <summary>       
        /// Property to check if the current thread is the dispatcher           
        /// </summary> 
        bool InvokeRequired { get; }                // Need these as WPF binding will need to be on the UI thread but the business logic executed elsewhere.

        /// <summary>
        /// Method to Invoke Code on UI Thread
        /// </summary>
        /// <param name="action">Code to be invoked</param>
        void BeginInvoke(Action action);
        /// <summary>
        /// Check InvokeRequired first when the caller may already be on the dispatcher's thread.
        /// </summary>
        void Invoke(Action action);
    }
}
