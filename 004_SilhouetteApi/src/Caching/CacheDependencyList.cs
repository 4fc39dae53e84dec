/*
 * Tracks the cache dependencies created for one image capture, keyed by cache key, so they can be
 * invalidated together or dropped one at a time as their cache entries leave.
 */
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Caching
{
    public class CacheDependencyList
    {
        private readonly Dictionary<string, ImageCaptureCacheDependency> dependencies = new Dictionary<string, ImageCaptureCacheDependency>();

        public ImageCaptureCacheDependency Create(System.Guid imageCaptureId, string cacheKey)
        {
            var dependency = new ImageCaptureCacheDependency(imageCaptureId, cacheKey);
            dependencies[cacheKey] = dependency;

            return dependency;
        }

        public void NotifyOfChange()
        {
            var deps = dependencies.Values.ToList();
            foreach (var d in deps)
                d.NotifyOfChange();
        }

        public int Remove(string cacheKey)
        {
            ImageCaptureCacheDependency d;
            if (dependencies.TryGetValue(cacheKey, out d))
                dependencies.Remove(cacheKey);

            // Returns the number of dependencies still held, which the manager uses to discard an
            // empty list; an unknown key leaves that count unchanged.
            return dependencies.Count;
        }
    }
}
