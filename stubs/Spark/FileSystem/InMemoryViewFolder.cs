// Stand-in for the Spark view engine (package not served): templates held in memory by path.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Spark.FileSystem
{
    public class InMemoryViewFolder : Dictionary<string, byte[]>, IViewFolder
    {
        public IViewFile GetViewSource(string path)
        {
            if (!HasView(path))
            {
                throw new FileNotFoundException("Template not found", path);
            }

            return new InMemoryViewFile(this[path]);
        }

        public IList<string> ListViews(string path)
        {
            string prefix = string.IsNullOrEmpty(path) ? string.Empty : path.TrimEnd('/', '\\') + "/";
            return Keys.Where(key => key.StartsWith(prefix)).ToList();
        }

        /// <summary>
        /// A path added with no contents is not a view.
        /// </summary>
        public bool HasView(string path)
        {
            return path != null && TryGetValue(path, out byte[] contents) && contents != null;
        }

        private sealed class InMemoryViewFile : IViewFile
        {
            private readonly byte[] contents;

            public InMemoryViewFile(byte[] contents)
            {
                this.contents = contents;
            }

            public Stream OpenViewStream()
            {
                return new MemoryStream(contents, false);
            }
        }
    }
}
