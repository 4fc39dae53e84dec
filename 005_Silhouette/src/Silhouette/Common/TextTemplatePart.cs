namespace Silhouette.Common
{
    using System.Collections.Generic;

    using Silhouette.Common.Util;

    /// <summary>
    /// One macro of a <see cref="TextTemplate"/>, such as "{patient,name}" or "{notes,weight:unit=kg,-}".
    /// </summary>
    public class TextTemplatePart
    {
        /// <summary>The macro text as it stood in the template.</summary>
        public string Macro { get; set; }

        /// <summary>The source of the value.</summary>
        public PartType Type { get; set; }

        /// <summary>The lowercased path (variable name) within the source.</summary>
        public string VariableName { get; set; }

        /// <summary>The "key=value" parameter given after the path, if any (key lowercased).</summary>
        public Dictionary<string, string> Parameters { get; set; }

        /// <summary>The text used when the value is empty; empty when the macro gives none.</summary>
        public string Default { get; set; }
    }
}
