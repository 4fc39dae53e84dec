/*
 * Wraps an ASP.NET CacheDependency around one image capture id and cache key. NotifyOfChange marks
 * the dependency as changed, which makes the cache evict the item that was inserted with it.
 */
using System;
using System.Web.Caching;

namespace Silhouette.Api.Caching
{
    public sealed class ImageCaptureCacheDependency : CacheDependency
    {
        private readonly Guid imageCaptureId;
        private readonly string cacheKey;

        public ImageCaptureCacheDependency(Guid imageCaptureId, string cacheKey)
        {
            this.imageCaptureId = imageCaptureId;
            this.cacheKey = cacheKey;
        }

        public Guid ImageCaptureId
        {
            get { return imageCaptureId; }
        }

        public string CacheKey
        {
            get { return cacheKey; }
        }

        public void NotifyOfChange()
        {
            base.NotifyDependencyChanged(this, EventArgs.Empty);
        }
    }
}
