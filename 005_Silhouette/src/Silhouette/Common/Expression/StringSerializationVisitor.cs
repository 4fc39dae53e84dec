/*
 * Walks an NCalc expression tree and rebuilds parseable expression text in Result, so that a tree
 * whose identifiers were renamed can be turned back into a string. Each token is appended with one
 * trailing space. EncapsulateNoValue and the function visitor trim that space before closing a
 * group, and put parentheses around every binary subexpression, so precedence is kept without
 * knowing operator priorities. Strings come out single-quoted with backslash escapes, and floats
 * use a '.' decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using NCalc.Domain;
using ValueType = NCalc.Domain.ValueType;

namespace Silhouette.Common.Expression
{
    /// <summary>Serializes expressions into their equivalent string representation.</summary>
    /// <remarks>Based on code extracted from NCalc.</remarks>
    internal class StringSerializationVisitor : LogicalExpressionVisitor
    {
        /// <summary>
        /// Accumulates text across all visits and is never cleared, so each serialization needs a
        /// new instance; ReplaceVariableReference reads it after Accept and trims the final space.
        /// </summary>
        public StringBuilder Result { get; protected set; }

        /// <summary>The number format information used when serializing numbers to strings.</summary>
        private readonly NumberFormatInfo numberFormatInfo;

        /// <summary>Initializes a new instance of the <see cref="StringSerializationVisitor"/> class.</summary>
        public StringSerializationVisitor()
        {
            Result = new StringBuilder();
            // A fresh NumberFormatInfo is used instead of the current culture's, so float output
            // always uses '.' as the decimal separator.
            this.numberFormatInfo = new NumberFormatInfo();
            this.numberFormatInfo.NumberDecimalSeparator = ".";
        }

        /// <summary>Serializes the expression to its string representation, performing encapsulation
        /// as needed (for instance, to handle operator precendence around parentheses around binary expressions).</summary>
        protected void EncapsulateNoValue(LogicalExpression expression)
        {
            // Value leaves are written directly, without parentheses and without the extra
            // trailing space added below.
            if (expression is ValueExpression)
            {
                expression.Accept(this);
                return;
            }

            // Only binary children are parenthesised. For example, (a + b) * c is written as "(a +
            // b) * c ": the left child gives "(a ", then "+ ", then "b ", the trailing space is
            // trimmed, and ") " closes the group. Identifiers, functions and unary children stay
            // bare.
            bool needEncapsulation = (expression is BinaryExpression);

            if (needEncapsulation)
            {
                Result.Append("(");
            }

            expression.Accept(this);

            // Drops the child's trailing spaces so the closing parenthesis sits right after the
            // content; this relies on the child having appended at least one character.
            while (Result[Result.Length - 1] == ' ')
            {
                Result.Remove(Result.Length - 1, 1);
            }

            if (needEncapsulation)
            {
                // The closing parenthesis gets a trailing space like every other token, so the
                // following operator sits one space away.
                Result.Append(") ");
            }
            else
            {
                Result.Append(" ");
            }
        }

        /// <summary>Visits the specified binary expression.</summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(BinaryExpression expression)
        {
            // Output in infix notation.

            EncapsulateNoValue(expression.LeftExpression);

            // Each operator is written in infix form followed by one space; operator types not
            // listed here append nothing.
            switch (expression.Type)
            {
                case BinaryExpressionType.And:
                    Result.Append("&& ");
                    break;
                case BinaryExpressionType.Or:
                    Result.Append("|| ");
                    break;
                case BinaryExpressionType.NotEqual:
                    Result.Append("!= ");
                    break;
                case BinaryExpressionType.LesserOrEqual:
                    Result.Append("<= ");
                    break;
                case BinaryExpressionType.GreaterOrEqual:
                    Result.Append(">= ");
                    break;
                case BinaryExpressionType.Lesser:
                    Result.Append("< ");
                    break;
                case BinaryExpressionType.Greater:
                    Result.Append("> ");
                    break;
                case BinaryExpressionType.Equal:
                    Result.Append("== ");
                    break;
                case BinaryExpressionType.Minus:
                    Result.Append("- ");
                    break;
                case BinaryExpressionType.Plus:
                    Result.Append("+ ");
                    break;
                case BinaryExpressionType.Modulo:
                    Result.Append("% ");
                    break;
                case BinaryExpressionType.Div:
                    Result.Append("/ ");
                    break;
                case BinaryExpressionType.Times:
                    Result.Append("* ");
                    break;
                case BinaryExpressionType.BitwiseOr:
                    Result.Append("| ");
                    break;
                case BinaryExpressionType.BitwiseAnd:
                    Result.Append("& ");
                    break;
                case BinaryExpressionType.BitwiseXOr:
                    // Writes '^' for bitwise XOR, distinct from the '~' the unary BitwiseNot
                    // below writes.
                    Result.Append("^ ");
                    break;
                case BinaryExpressionType.LeftShift:
                    Result.Append("<< ");
                    break;
                case BinaryExpressionType.RightShift:
                    Result.Append(">> ");
                    break;
            }

            EncapsulateNoValue(expression.RightExpression);
        }

        /// <summary>Visits the specified function expression.</summary>
        /// <param name="function">The function expression.</param>
        public override void Visit(Function function)
        {
            // The function name is written exactly as stored in the tree, followed by its
            // comma-separated arguments.
            Result.Append(function.Identifier.Name);
            Result.Append("(");

            for (int i = 0; i < function.Expressions.Length; i++)
            {
                // Arguments are visited directly rather than through EncapsulateNoValue, so a
                // binary argument gets no parentheses; the commas alone separate them.
                function.Expressions[i].Accept(this);
                if (i < function.Expressions.Length - 1)
                {
                    // Removes one trailing space before the comma, so arguments read "f(a, b)"
                    // rather than "f(a , b)".
                    if (Result[Result.Length - 1] == ' ')
                    {
                        Result.Remove(Result.Length - 1, 1);
                    }

                    Result.Append(", ");
                }
            }

            // Trims any space before the closing parenthesis; with zero arguments the last
            // character is "(" and nothing is removed, giving "f() ".
            while (Result[Result.Length - 1] == ' ')
            {
                Result.Remove(Result.Length - 1, 1);
            }

            Result.Append(") ");
        }

        /// <summary>Visits the specified identifier.</summary>
        /// <param name="parameter">The parameter.</param>
        public override void Visit(Identifier parameter)
        {
            // Appended with no trailing space; the enclosing EncapsulateNoValue adds it. A renamed
            // identifier shows its new name here.
            this.Result.Append(parameter.Name);
        }

        /// <summary>Not supported; a LogicalExpression leaf node should not appear.</summary>
        /// <param name="expression">The expression.</param>
        /// <exception cref="NotSupportedException">When the visitor is used with a <see cref="LogicalExpression"/></exception>
        public override void Visit(LogicalExpression expression)
        {
            // The base node type is not expected in a parsed tree, so reaching it is treated as
            // unsupported.
            throw new NotSupportedException();
        }

        /// <summary>Visits the specified ternary expression.</summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(TernaryExpression expression)
        {
            // Condition, true branch and false branch each go through EncapsulateNoValue, so
            // binary parts get parentheses: "(a > b) ? x : y ".
            EncapsulateNoValue(expression.LeftExpression);
            this.Result.Append("? ");
            EncapsulateNoValue(expression.MiddleExpression);
            this.Result.Append(": ");
            EncapsulateNoValue(expression.RightExpression);
        }

        /// <summary>Visits the specified unary expression.</summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(UnaryExpression expression)
        {
            // Output a unary expression in prefix notation.

            switch (expression.Type)
            {
                // Unary operators are written with no space before the operand, such as "!x" or
                // "-(a + b)".
                case UnaryExpressionType.Not:
                    Result.Append("!");
                    break;
                case UnaryExpressionType.Negate:
                    Result.Append("-");
                    break;
                case UnaryExpressionType.BitwiseNot:
                    Result.Append("~");
                    break;
            }

            EncapsulateNoValue(expression.Expression);
        }

        /// <summary>Visits the specified value expression.</summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(ValueExpression expression)
        {
            switch (expression.Type)
            {
                case ValueType.Integer:
                    Result.Append(expression.Value.ToString()).Append(" ");
                    break;

                case ValueType.String:
                    // Strings are always written in single quotes after escaping, which is the
                    // same literal form the Compile workaround converts double-quoted strings
                    // into.
                    Result.Append("'").Append(ToLiteral(expression.Value.ToString())).Append("'").Append(" ");
                    break;

                case ValueType.DateTime:
                    // The date text is the value's default ToString between '#' marks, so it
                    // follows the current culture's date format.
                    Result.Append("#").Append(expression.Value.ToString()).Append("#").Append(" ");
                    break;

                case ValueType.Float:
                    // The value's text is parsed back as a decimal and reformatted with the '.'
                    // separator. For example, 2.5 printed as "2,5" under a comma culture parses to
                    // 2.5m and is written as "2.5".
                    Result.Append(decimal.Parse(expression.Value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString(this.numberFormatInfo)).Append(" ");
                    break;

                case ValueType.Boolean:
                    // Booleans are lowercased, so True is written as "true".
                    Result.Append(expression.Value.ToString().ToLowerInvariant()).Append(" ");
                    break;
            }
        }

        /// <summary>Converts a string to its literal representation.</summary>
        /// <param name="input">The string.</param>
        /// <returns></returns>
        private static string ToLiteral(string input)
        {
            // Escapes backslash, the single quote and the common control characters so the result
            // can sit inside a single-quoted literal.
            StringBuilder sb = new StringBuilder(input.Length + 2);
            foreach (char c in input)
            {
                switch (c)
                {
                    case '\'':
                        sb.Append("\\'");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\0':
                        sb.Append("\\0");
                        break;
                    case '\a':
                        sb.Append("\\a");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\v':
                        sb.Append("\\v");
                        break;
                    default:
                        if (Char.GetUnicodeCategory(c) != UnicodeCategory.Control)
                        {
                            sb.Append(c);
                        }
                        else
                        {
                            sb.Append("\\u");
                            sb.Append(((ushort)c).ToString("x4"));
                        }

                        break;
                }
            }

            return sb.ToString();
        }
    }
}
