/*
 * Base class for the compiled templates: it exposes the assigned Model, HTML-encodes values
 * through H (null becomes an empty string) and reads Madcap from the model dynamically.
 */
using System;
using Spark;
using System.Web;

namespace Silhouette.DataAccess.Export
{
    public abstract class SparkView : AbstractSparkView
    {
        public object Model { get; set; }
        public bool Madcap => ((dynamic)this.Model).Madcap;

        public string H(object s)
        {
            string encodedStr = System.Web.HttpUtility.HtmlEncode((s ?? string.Empty).ToString());
            return encodedStr;
        }

        public HtmlString HTML(object s)
        {
            return new HtmlString(Convert.ToString(s));
        }
    }
}
