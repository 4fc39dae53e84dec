/*
 * Runs tasks on thread-pool threads and keeps non-null results in the ASP.NET runtime cache under
 * a caller-given id. AddTaskToQueue answers from that cache when it can; otherwise it adds the
 * task to a shared pending list, which IsTaskCompleted checks, and ProcessItem removes it when the
 * work ends. After Stop, work items skip both processing and the completion handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Caching;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// TaskResultType must be a reference type so that null can mean both "not cached" and "no
    /// result".
    /// </summary>
    public class BackgroundLoader<TaskType, TaskResultType> where TaskResultType : class
    {
        private struct TaskInfo
        {
            public string Id { get; set; }
            public TaskType Task { get; set; }
        }

        /// <summary>
        /// Pending tasks; also the lock object guarding isShuttingDown.
        /// </summary>
        private readonly List<TaskInfo> queue = new List<TaskInfo>();
        private bool isShuttingDown;
        private readonly Func<TaskType, TaskResultType> taskProcessor;
        private readonly Action<TaskType, TaskResultType> taskCompletionHandler;

        public BackgroundLoader( Func<TaskType, TaskResultType> taskProcessor, Action<TaskType, TaskResultType> taskCompletionHandler )
        {
            this.taskProcessor = taskProcessor;
            this.taskCompletionHandler = taskCompletionHandler;
        }

        public void Start()
        {
            lock ( queue )
            {
                isShuttingDown = false;
            }
        }

        public void Stop()
        {
            lock ( queue )
            {
                isShuttingDown = true;
            }
        }

        public void AddTaskToQueue( TaskType task, string id )
        {
            // See whether this task is cached and if not kick of the task in the background.
            var cachedValue = ( TaskResultType ) System.Web.HttpRuntime.Cache[ id ];

            // On a cache hit the handler runs at once on the caller's thread and nothing is
            // queued.
            if ( cachedValue != null )
            {
                taskCompletionHandler( task, cachedValue );
                return;
            }

            var taskInfo = new TaskInfo() { Id = id, Task = task };

            // Lock the queue, then add this entry to the queue.
            lock ( queue )
            {
                queue.Add( taskInfo );
            }

            // Do the work on a background thread while processing any messages.
            ThreadPool.QueueUserWorkItem( new WaitCallback( ProcessItem ), taskInfo );
        }

        public bool IsTaskCompleted( TaskType task )
        {
            lock ( queue )
            {
                // Matches by Task.Equals, so a task that was never queued also counts as
                // completed.
                return queue.FindIndex( ( TaskInfo x ) => x.Task.Equals( task ) ) == -1;
            }
        }

        private void ProcessItem( object state )
        {
            var taskInfo = ( TaskInfo ) state;
            TaskResultType result = null;

            if ( ! isShuttingDown )
            {
                result = taskProcessor( taskInfo.Task );

                // Null results are not cached, so the same id is processed again next time; cached
                // ones expire after two minutes unused.
                if ( result != null )
                {
                    System.Web.HttpRuntime.Cache.Add( taskInfo.Id, result, null, Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes( 2 ), CacheItemPriority.Normal, null );
                }
            }

            // Take this item off the queue
            lock ( queue )
            {
                // Removes by value equality of Id and Task, so only one of two identical entries
                // goes per call.
                queue.Remove( taskInfo );
            }

            if ( ! isShuttingDown )
            {
                taskCompletionHandler( taskInfo.Task, result );
            }
        }
    }
}
