// Stand-in for the Spark view engine (package not served): names the templates of a view.
using System.Collections.Generic;

namespace Spark
{
    public class SparkViewDescriptor
    {
        public IList<string> Templates { get; } = new List<string>();

        public SparkViewDescriptor AddTemplate(string template)
        {
            Templates.Add(template);
            return this;
        }
    }
}
