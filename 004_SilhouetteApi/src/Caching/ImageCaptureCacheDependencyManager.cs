/*
 * Keeps one process-wide registry, reached through Instance, that maps each image capture id to
 * the cache dependencies created for it, so a change to a capture can evict every cached item
 * derived from it. CreateCacheDependency registers a dependency under the id, CacheItemRemoved
 * unregisters one when its entry leaves the cache, and NotifyOfChange detaches a capture's whole
 * list and signals each dependency in it. All reads and writes of the shared dictionary happen
 * under a single lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using log4net;

namespace Silhouette.Api.Caching
{
    public class ImageCaptureCacheDependencyManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageCaptureCacheDependencyManager));
        private static readonly ImageCaptureCacheDependencyManager SingletonInstance = new ImageCaptureCacheDependencyManager();
        /// <summary>
        /// An id has a list here only while at least one of its dependencies is registered, because
        /// lists are created just before their first dependency is added and are removed once they
        /// become empty.
        /// </summary>
        private readonly Dictionary<System.Guid, CacheDependencyList> dependencies = new Dictionary<System.Guid, CacheDependencyList>();
        private readonly object lockObject = new object();

        private ImageCaptureCacheDependencyManager()
        {
        }

        public static ImageCaptureCacheDependencyManager Instance
        {
            get { return SingletonInstance; }
        }

        public void CacheItemRemoved(string cacheKey)
        {
            Log.DebugFormat("Removing CacheKey '{0}'", cacheKey);

            // The id is parsed from the key's layout, so keys passed here must follow the image
            // key format; a null or empty key maps to Guid.Empty.
            Guid imageCaptureId = CacheKeyUtil.GetImageCaptureId(cacheKey);
            lock (lockObject)
            {
                CacheDependencyList list;

                if (dependencies.TryGetValue(imageCaptureId, out list))
                {
                    int numberOfDependenciesRemaining = list.Remove(cacheKey);

                    // Remove if no longer have any dependencies
                    if (numberOfDependenciesRemaining == 0)
                    {
                        dependencies.Remove(imageCaptureId);
                        Log.DebugFormat("Removed Cachekey dependency. This left no dependencies left for imagecapture '{0}' and it was removed", imageCaptureId);
                    }
                    else
                    {
                        Log.DebugFormat("Removed Cachekey dependency. This left {0} dependencies left for imagecapture '{1}'", numberOfDependenciesRemaining, imageCaptureId);
                    }
                }

                Log.DebugFormat("Total ImageCapture Lists: {0}", dependencies.Count);
            }
        }

        public CacheDependency CreateCacheDependency(Guid imageCaptureId, string cacheKey)
        {
            Log.DebugFormat("Creating cache dependency for imagecapture '{0}', cachekey '{1}'", imageCaptureId, cacheKey);

            lock (lockObject)
            {
                CacheDependencyList deps;

                if (!dependencies.TryGetValue(imageCaptureId, out deps))
                {
                    Log.DebugFormat("Created dependency list for imagecapture '{0}'", imageCaptureId);

                    deps = new CacheDependencyList();
                    dependencies[imageCaptureId] = deps;
                }

                Log.DebugFormat("Total ImageCapture Lists: {0}", dependencies.Count);
                // A list is created for an id the first time it is used. A repeated call with the
                // same cache key replaces that key's earlier dependency in the list without
                // signalling the old one.
                ImageCaptureCacheDependency dep = deps.Create(imageCaptureId, cacheKey);

                return dep;
            }
        }

        /// <summary>
        /// Notify the manager that an imageCapture item has changed. All cache depenencies will have their cache item removed.
        /// </summary>
        public void NotifyOfChange(IEnumerable<Guid> imageCaptureIds)
        {
            if (imageCaptureIds == null)
            {
                throw new ArgumentNullException("imageCaptureIds");
            }

            var listsToNotify = new List<CacheDependencyList>();

            // Lists are detached from the dictionary while the lock is held, so an id repeated in
            // the input is found only once. Later CacheItemRemoved calls for those keys find no
            // list and change nothing.
            lock (lockObject)
            {
                foreach (var imageCaptureId in imageCaptureIds)
                {
                    CacheDependencyList list;

                    if (dependencies.TryGetValue(imageCaptureId, out list))
                    {
                        Log.DebugFormat("Notified of change to ImageCapture '{0}'", imageCaptureId);
                        dependencies.Remove(imageCaptureId);
                        listsToNotify.Add(list);
                    }
                }

                Log.DebugFormat("Total ImageCapture Lists: {0}", dependencies.Count);
            }

            // Notifying for each lists and each item the cache here
            foreach (var list in listsToNotify)
            {
                // Signalling happens after the lock is released, so the cache evictions it
                // triggers do not run while the registry is locked.
                list.NotifyOfChange();
            }
        }

        /// <summary>
        /// Notify the manager that an imageCapture item has changed. All cache depenencies will have their cache item removed.
        /// </summary>
        public void NotifyOfChange(Guid imageCaptureId)
        {
            NotifyOfChange(new[] { imageCaptureId });
        }
    }
}
