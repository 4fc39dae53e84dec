// Stand-in for the Spark view engine (package not served): the base of every view; renders the
// view's template with the view itself as the root of its expressions.
using System.IO;

namespace Spark
{
    public abstract class AbstractSparkView
    {
        internal SparkTemplate Template { get; set; }

        internal bool AutomaticEncoding { get; set; }

        public virtual void RenderView(TextWriter writer)
        {
            Template.Render(this, AutomaticEncoding, writer);
        }
    }
}
