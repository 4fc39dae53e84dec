// Stand-in for RazorEngine (package not served): the base class of a compiled template. The methods
// are the ones the Razor code generator calls: expressions are HTML-encoded, literals written as they are.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace RazorEngine.Templating
{
    public abstract class TemplateBase
    {
        private TextWriter writer;

        public abstract void Execute();

        public void Write(object value)
        {
            this.WriteTo(this.writer, value);
        }

        public void WriteLiteral(string literal)
        {
            this.WriteLiteralTo(this.writer, literal);
        }

        public void WriteTo(TextWriter writer, object value)
        {
            if (value == null)
            {
                return;
            }

            writer.Write(WebUtility.HtmlEncode(Convert.ToString(value, CultureInfo.CurrentCulture)));
        }

        public void WriteLiteralTo(TextWriter writer, string literal)
        {
            writer.Write(literal);
        }

        public void WriteAttribute(string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params AttributeValue[] values)
        {
            this.WriteAttributeTo(this.writer, name, prefix, suffix, values);
        }

        /// <summary>
        /// Writes an attribute whose value holds code. As in Razor pages, an attribute made of one value
        /// that is null or false is left out, and true writes the attribute's name.
        /// </summary>
        public void WriteAttributeTo(TextWriter writer, string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params AttributeValue[] values)
        {
            if (values.Length == 1 && !values[0].Literal)
            {
                var single = values[0].Value;
                if (single == null || single is bool b && !b)
                {
                    return;
                }

                if (single is bool)
                {
                    writer.Write(prefix.Item1 + name + suffix.Item1);
                    return;
                }
            }

            writer.Write(prefix.Item1);
            foreach (var value in values)
            {
                if (value.Value == null || value.Value is bool)
                {
                    continue;
                }

                writer.Write(value.Prefix);
                if (value.Literal)
                {
                    this.WriteLiteralTo(writer, Convert.ToString(value.Value, CultureInfo.CurrentCulture));
                }
                else
                {
                    this.WriteTo(writer, value.Value);
                }
            }

            writer.Write(suffix.Item1);
        }

        /// <summary>
        /// Resolves an application-relative URL ("~/..."); a template has no application root, so the
        /// URL is taken from the root of the site.
        /// </summary>
        public string ResolveUrl(string path)
        {
            return path.StartsWith("~", StringComparison.Ordinal) ? path.Substring(1) : path;
        }

        internal string Run(object model)
        {
            this.SetModel(model);
            var builder = new StringBuilder();
            using (this.writer = new StringWriter(builder, CultureInfo.CurrentCulture))
            {
                this.Execute();
            }

            return builder.ToString();
        }

        internal abstract void SetModel(object model);
    }

    public abstract class TemplateBase<T> : TemplateBase
    {
        public T Model { get; set; }

        internal override void SetModel(object model)
        {
            this.Model = (T)model;
        }
    }

    /// <summary>
    /// One piece of an attribute value as the Razor code generator passes it: the text before it,
    /// the value, and whether the value is literal text.
    /// </summary>
    public class AttributeValue
    {
        private AttributeValue(string prefix, object value, bool literal)
        {
            this.Prefix = prefix;
            this.Value = value;
            this.Literal = literal;
        }

        public string Prefix { get; }

        public object Value { get; }

        public bool Literal { get; }

        public static implicit operator AttributeValue(Tuple<Tuple<string, int>, Tuple<object, int>, bool> value)
        {
            return new AttributeValue(value.Item1.Item1, value.Item2.Item1, value.Item3);
        }

        public static implicit operator AttributeValue(Tuple<Tuple<string, int>, Tuple<string, int>, bool> value)
        {
            return new AttributeValue(value.Item1.Item1, value.Item2.Item1, value.Item3);
        }
    }
}
