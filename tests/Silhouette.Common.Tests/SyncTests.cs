using System;
using Silhouette.Common.Sync;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class SyncTests
    {
        [Fact]
        public void FileDownloadUrlGenerator_splits_the_sdr_url_it_builds_relative_or_absolute()
        {
            var id = Guid.NewGuid();
            string url = FileDownloadUrlGenerator.GetSdrUrl(id);

            // A relative URL from GetSdrUrl splits back into its type and id.
            Assert.True(FileDownloadUrlGenerator.TrySplitUrl(url, out FileTransferType type, out string guidString));
            Assert.Equal(FileTransferType.SDR, type);
            Assert.Equal(id, new Guid(guidString));

            var absolute = new Uri(new Uri("http://127.0.0.1/sync/"), url).ToString();
            // The same path resolved against a base URL still splits.
            Assert.True(FileDownloadUrlGenerator.TrySplitUrl(absolute, out type, out guidString));
            Assert.Equal(id, new Guid(guidString));
        }

        [Fact]
        public void FileDownloadUrlGenerator_refuses_urls_of_another_form()
        {
            Assert.False(FileDownloadUrlGenerator.TrySplitUrl("http://127.0.0.1/outline/model.onnx", out _, out string guidString));
            // On failure guidString is null.
            Assert.Null(guidString);
            Assert.False(FileDownloadUrlGenerator.TrySplitUrl("files/4/not-a-guid", out _, out _));
            // A transfer type number that is not known is refused even when the id is a valid
            // guid.
            Assert.False(FileDownloadUrlGenerator.TrySplitUrl("files/9999/" + Guid.NewGuid(), out _, out _));
            Assert.False(FileDownloadUrlGenerator.TrySplitUrl(null, out _, out _));
        }
    }
}
