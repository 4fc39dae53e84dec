using Silhouette.Processing.SurfaceModelling;
using System.Collections.Generic;

namespace Silhouette.Processing.Utility
{
    public static class ModelBoundaryUtility
    {
        /// <summary>
        /// Flatten a parent and children list into a single list.
        /// </summary>
        /// <param name="parents">List of parent model boundaries to flatten.</param>
        /// <returns>A single list containing parents and children.</returns>
        public static List<ModelBoundary> Flatten(List<ModelBoundary> parents)
        {
            var children = new List<ModelBoundary>();
            var queue = new Queue<ModelBoundary>();

            foreach (var parent in parents)
            {
                queue.Enqueue(parent);
            }

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (item == null)
                {
                    continue;
                }

                // Children must not be null. Null items inside it are queued and skipped on
                // dequeue.
                item.Children.ForEach(x => queue.Enqueue(x));
                children.Add(item);
            }
            return children;
        }
    }
}
