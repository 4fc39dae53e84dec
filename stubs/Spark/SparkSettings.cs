// Stand-in for the Spark view engine (package not served): the settings HtmlGenerator sets.
using System;

namespace Spark
{
    public class SparkSettings
    {
        public bool AutomaticEncoding { get; private set; }

        public bool Debug { get; private set; }

        public Type PageBaseType { get; private set; } = typeof(AbstractSparkView);

        public SparkSettings SetAutomaticEncoding(bool automaticEncoding)
        {
            AutomaticEncoding = automaticEncoding;
            return this;
        }

        public SparkSettings SetDebug(bool debug)
        {
            Debug = debug;
            return this;
        }

        public SparkSettings SetPageBaseType(Type pageBaseType)
        {
            PageBaseType = pageBaseType;
            return this;
        }
    }
}
