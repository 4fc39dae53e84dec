/*
 * Walks every node of an NCalc expression tree and calls Callback once for each Identifier it
 * reaches, including identifiers in function arguments and in all three parts of a ternary. Value
 * nodes are skipped. The Expression helpers use this walk to collect, find or rename variable
 * references.
 */
using System;
using NCalc.Domain;

namespace Silhouette.Common.Expression
{
    internal class VariableReferenceVisitor : LogicalExpressionVisitor
    {
        public Action<Identifier> Callback { get; set; }

        public VariableReferenceVisitor(Action<Identifier> callback)
        {
            this.Callback = callback;
        }

        public override void Visit(Identifier identifier)
        {
            Callback(identifier);
        }

        public override void Visit(Function function)
        {
            // Only the argument expressions are visited, so a function's own name is never passed
            // to Callback.
            for (int i = 0; i < function.Expressions.Length; ++i)
            {
                function.Expressions[i].Accept(this);
            }
        }

        public override void Visit(ValueExpression expression)
        {
            // No variable references; no action necessary.
        }

        public override void Visit(UnaryExpression expression)
        {
            expression.Expression.Accept(this);
        }

        public override void Visit(BinaryExpression expression)
        {
            expression.LeftExpression.Accept(this);
            expression.RightExpression.Accept(this);
        }

        public override void Visit(TernaryExpression expression)
        {
            expression.LeftExpression.Accept(this);
            expression.MiddleExpression.Accept(this);
            expression.RightExpression.Accept(this);
        }

        public override void Visit(LogicalExpression expression)
        {
            // A bare base node is not expected in a parsed tree, so reaching it fails the walk.
            throw new InvalidOperationException();
        }
    }
}
