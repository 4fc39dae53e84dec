namespace Silhouette.Connect.Authentication
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Silhouette.Common.EventAggregation;

    /// <summary>
    /// Published when the user abandons a sign-in. Listeners register the tasks that must finish
    /// before the publisher logs out.
    /// </summary>
    public class OnlineLoginCancelledEvent : Event
    {
        private readonly List<Task> blockingTasks = new List<Task>();

        public IReadOnlyList<Task> BlockingTasks => this.blockingTasks;

        public void RegisterBlockingTask(Task task)
        {
            this.blockingTasks.Add(task);
        }
    }
}
