// Stand-in for the Spark view engine (package not served): one template's contents.
using System.IO;

namespace Spark.FileSystem
{
    public interface IViewFile
    {
        Stream OpenViewStream();
    }
}
