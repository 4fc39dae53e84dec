// Stand-in for the Spark view engine (package not served). Spark compiles a template's C# into a
// view class; this stand-in interprets the plain part of the language that the shipped templates
// use instead:
//   ${expr}  the value, HTML-encoded when automatic encoding is on;  !{expr}  the value unencoded
//   <for each="var name in expr"> ... </for>   repeats its body for each item
//   <if condition="expr"> ... </if>            keeps its body when the value is true
// An expr is a dotted member path from the view (Model.Items.Count) or from a loop variable,
// optionally preceded by "!", or a call of a one-argument view method: H(expr), HTML(expr).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace Spark
{
    internal sealed class SparkTemplate
    {
        private static readonly Regex TagOrExpression = new Regex(
            @"<for\s+each=""var\s+(?<var>\w+)\s+in\s+(?<in>[^""]+)""\s*>|<if\s+condition=""(?<cond>[^""]+)""\s*>|</for>|</if>|(?<enc>[$!])\{(?<expr>[^}]+)\}",
            RegexOptions.Compiled);

        private readonly List<Node> nodes;

        private SparkTemplate(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        public static SparkTemplate Parse(string source)
        {
            int position = 0;
            var nodes = ParseNodes(source, ref position, null);
            return new SparkTemplate(nodes);
        }

        public void Render(object view, bool automaticEncoding, TextWriter writer)
        {
            var scope = new Dictionary<string, object>();
            RenderNodes(nodes, view, scope, automaticEncoding, writer);
        }

        private static List<Node> ParseNodes(string source, ref int position, string closingTag)
        {
            var result = new List<Node>();
            while (position < source.Length)
            {
                Match match = TagOrExpression.Match(source, position);
                if (!match.Success)
                {
                    result.Add(new Node { Text = source.Substring(position) });
                    position = source.Length;
                    break;
                }

                if (match.Index > position)
                {
                    result.Add(new Node { Text = source.Substring(position, match.Index - position) });
                }

                position = match.Index + match.Length;

                if (match.Value == "</for>" || match.Value == "</if>")
                {
                    if (match.Value != closingTag)
                    {
                        throw new FormatException("Unexpected " + match.Value + " in template.");
                    }

                    return result;
                }

                if (match.Groups["var"].Success)
                {
                    var children = ParseNodes(source, ref position, "</for>");
                    result.Add(new Node { LoopVariable = match.Groups["var"].Value, Expression = match.Groups["in"].Value.Trim(), Children = children });
                }
                else if (match.Groups["cond"].Success)
                {
                    var children = ParseNodes(source, ref position, "</if>");
                    result.Add(new Node { Expression = match.Groups["cond"].Value.Trim(), Children = children, IsCondition = true });
                }
                else
                {
                    result.Add(new Node { Expression = match.Groups["expr"].Value.Trim(), Raw = match.Groups["enc"].Value == "!" });
                }
            }

            if (closingTag != null)
            {
                throw new FormatException("Missing " + closingTag + " in template.");
            }

            return result;
        }

        private static void RenderNodes(List<Node> nodes, object view, Dictionary<string, object> scope, bool encode, TextWriter writer)
        {
            foreach (Node node in nodes)
            {
                if (node.Text != null)
                {
                    writer.Write(node.Text);
                }
                else if (node.LoopVariable != null)
                {
                    var items = Evaluate(node.Expression, view, scope) as IEnumerable;
                    // A null or non-enumerable collection renders nothing here; in Spark, a loop
                    // over null throws.
                    if (items == null) continue;
                    foreach (object item in items)
                    {
                        var inner = new Dictionary<string, object>(scope) { [node.LoopVariable] = item };
                        RenderNodes(node.Children, view, inner, encode, writer);
                    }
                }
                else if (node.IsCondition)
                {
                    // A null or non-bool condition just drops the body here; in Spark the
                    // condition must compile as a bool.
                    if (Evaluate(node.Expression, view, scope) is bool condition && condition)
                    {
                        RenderNodes(node.Children, view, scope, encode, writer);
                    }
                }
                else
                {
                    object value = Evaluate(node.Expression, view, scope);
                    string text = value is IHtmlString html ? html.ToHtmlString() : Convert.ToString(value);
                    writer.Write(encode && !node.Raw && !(value is IHtmlString) ? HttpUtility.HtmlEncode(text) : text);
                }
            }
        }

        private static object Evaluate(string expression, object view, Dictionary<string, object> scope)
        {
            expression = expression.Trim();
            if (expression.StartsWith("!"))
            {
                return !(bool)Evaluate(expression.Substring(1), view, scope);
            }

            Match call = Regex.Match(expression, @"^(?<method>\w+)\((?<arg>.*)\)$");
            if (call.Success)
            {
                object argument = Evaluate(call.Groups["arg"].Value, view, scope);
                MethodInfo method = view.GetType().GetMethod(call.Groups["method"].Value, BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(object) }, null)
                    ?? throw new MissingMethodException(view.GetType().Name, call.Groups["method"].Value);
                return method.Invoke(view, new[] { argument });
            }

            string[] path = expression.Split('.');
            object current;
            int start;
            if (scope.TryGetValue(path[0], out current))
            {
                start = 1;
            }
            else
            {
                current = view;
                start = 0;
            }

            // A null part-way along the path gives null and writes nothing, while in Spark ${a.b}
            // with a null a throws unless written $!{a.b}.
            for (int i = start; i < path.Length && current != null; i++)
            {
                PropertyInfo property = current.GetType().GetProperty(path[i], BindingFlags.Public | BindingFlags.Instance)
                    ?? throw new MissingMemberException(current.GetType().Name, path[i]);
                current = property.GetValue(current, null);
            }

            return current;
        }

        private sealed class Node
        {
            public string Text;
            public string Expression;
            public string LoopVariable;
            public bool IsCondition;
            public bool Raw;
            public List<Node> Children;
        }
    }
}
