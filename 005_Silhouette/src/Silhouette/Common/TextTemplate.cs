namespace Silhouette.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// A parsed text template (see <see cref="TextTemplateStringExpansion.ParseTemplate"/>): the text with each
    /// macro replaced by "{0}", "{1}" and so on, and the details of each macro in the same order.
    /// </summary>
    public class TextTemplate
    {
        public TextTemplate()
        {
            this.Parts = new List<TextTemplatePart>();
        }

        /// <summary>The template text with the macros replaced by format placeholders.</summary>
        public string Template { get; set; }

        /// <summary>The macros, in placeholder order.</summary>
        public IList<TextTemplatePart> Parts { get; private set; }
    }
}
