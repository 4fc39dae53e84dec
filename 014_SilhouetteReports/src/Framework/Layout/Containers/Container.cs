/*
 * Base for elements that hold an ordered child list; it counts as complete once every child is,
 * and it looks children up by Id.
 */
namespace Silhouette.Reports.Framework.Layout.Containers
{
    using System.Collections.Generic;
    using System.Linq;
    using Silhouette.Reports.Framework.Layout.Elements;

    public abstract class Container : Element
    {
        protected Container()
        {
            this.Children = new List<Element>();
        }

        public List<Element> Children { get; set; }

        public string ChildContentVisibleIf { get; set; }

        public override bool DrawingComplete
        {
            // A null or empty child list counts as complete. The setter ignores assignments, so
            // completeness comes only from the children.
            get => this.Children?.All(x => x.DrawingComplete) ?? true;

            protected set
            {
            }
        }

        /// <summary>
        /// Only direct children are searched; nested containers are not.
        /// </summary>
        public override Element FindElementByName(string name)
        {
            for (int i = 0, count = this.Children.Count; i < count; ++i)
            {
                var child = this.Children[i];
                if (child.Id == name)
                {
                    return child;
                }
            }

            return null;
        }
    }
}
