// Stand-in for the Spark view engine (package not served): where templates are read from.
using System.Collections.Generic;

namespace Spark.FileSystem
{
    public interface IViewFolder
    {
        IViewFile GetViewSource(string path);

        IList<string> ListViews(string path);

        bool HasView(string path);
    }
}
