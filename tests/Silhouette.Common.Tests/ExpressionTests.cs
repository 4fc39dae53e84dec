using System;
using System.Collections.Generic;
using Xunit;
using Expr = Silhouette.Common.Expression.Expression;

namespace Silhouette.Common.Tests
{
    public class ExpressionTests
    {
        [Fact]
        public void Evaluate_works_out_a_calculated_note_from_the_note_values_ignoring_case()
        {
            var values = new Dictionary<string, object> { { "Weight", 80.0 }, { "height", 2.0 } };

            // "weight" and "Height" find "Weight" and "height": 80 / (2 * 2) = 20.
            Assert.Equal(20.0, Expr.Evaluate<double>("weight / (Height * Height)", values));
        }

        [Fact]
        public void ContainsErrors_reports_a_formula_that_does_not_parse_and_passes_one_that_does()
        {
            // A formula that does not parse yields true and a message that is not empty.
            Assert.True(Expr.ContainsErrors("weight * (2 +", out var message));
            Assert.NotEqual(string.Empty, message);

            Assert.False(Expr.ContainsErrors("weight * (2 + 3)", out message));
            // A formula that parses yields an empty message, not null.
            Assert.Equal(string.Empty, message);
        }

        [Fact]
        public void ReplaceVariableReference_renames_every_reference_and_keeps_text_without_one()
        {
            // Both references are renamed whatever their case, including the one inside a function
            // call.
            var renamed = Expr.ReplaceVariableReference("IsNull(Weight, 0) + weight * 2", "weight", "mass");

            // The renamed formula names only "mass", once; with mass = 3 it gives 3 + 3 * 2 = 9.
            Assert.Equal(new[] { "mass" }, Expr.FindVariableReferences(renamed));
            Assert.Equal(9.0, Expr.Evaluate<double>(renamed, new Dictionary<string, object> { { "mass", 3.0 } }));

            // Text with no reference comes back exactly as given.
            Assert.Equal("height * 2", Expr.ReplaceVariableReference("height * 2", "weight", "mass"));
        }

        [Fact]
        public void ReplaceVariableReference_writes_xor_back_as_xor()
        {
            var renamed = Expr.ReplaceVariableReference("flags ^ 4", "flags", "bits");

            Assert.Equal("bits ^ 4", renamed);
            // "^" stays XOR when written back: 2 XOR 4 = 6, whereas a power would give 16.
            Assert.Equal(6, Expr.Evaluate<int>(renamed, new Dictionary<string, object> { { "bits", 2 } }));
        }

        [Fact]
        public void ReplaceVariableReference_keeps_a_small_decimal_literal()
        {
            var renamed = Expr.ReplaceVariableReference("weight * 0.00001", "weight", "mass");

            // The literal keeps its decimal form, not the exponent form a double would print by
            // default.
            Assert.Equal("mass * 0.00001", renamed);
        }

        [Fact]
        public void Double_quoted_literals_are_read_as_strings_with_their_quotes_kept()
        {
            var values = new Dictionary<string, object> { { "name", "it's \"x\"" } };

            // A double-quoted literal is read as a string, with its escaped quotes kept.
            Assert.True(Expr.Evaluate<bool>("name == \"it's \\\"x\\\"\"", values));
        }

        [Fact]
        public void List_and_value_functions_read_the_named_variable()
        {
            var values = new Dictionary<string, object>
            {
                { "colours", "red;green; ;blue" },
                { "blank", string.Empty },
                { "count", "12" },
            };

            Assert.True(Expr.Evaluate<bool>("ListContains(colours, 'green')", values));
            // ListContains is case sensitive.
            Assert.False(Expr.Evaluate<bool>("ListContains(colours, 'Green')", values));
            // The list splits on ';', and the blank entry " " is not counted, so four entries give
            // 3.
            Assert.Equal(3, Expr.Evaluate<int>("ListLength(colours)", values));
            // An empty string counts as having no value, so IsNull also falls back to its default.
            Assert.True(Expr.Evaluate<bool>("HasNoValue(blank)", values));
            Assert.Equal("none", Expr.Evaluate<string>("IsNull(blank, 'none')", values));
            Assert.Equal(12, Expr.Evaluate<int>("ParseInt(count)", values));
            // Text that does not parse gives int.MinValue rather than throwing.
            Assert.Equal(int.MinValue, Expr.Evaluate<int>("ParseInt(colours)", values));
        }

        [Fact]
        public void Anatomy_and_summary_functions_read_the_callers_keys()
        {
            // The anatomy and summary functions read these fixed keys, not variables named in the
            // formula.
            var values = new Dictionary<string, object>
            {
                { Expr.AnatomyGroupVariable, "Leg" },
                { Expr.AnatomyGrossDivisionVariable, "Foot" },
                { Expr.SummaryMeasurementAreaPrefix + "f1", 4.5 },
            };

            Assert.True(Expr.Evaluate<bool>("IsAnatomicalSite('Leg', 'Foot')", values));
            Assert.False(Expr.Evaluate<bool>("IsAnatomicalSite('Leg', 'Hand')", values));
            // A third level that the values do not supply makes the match fail.
            Assert.False(Expr.Evaluate<bool>("IsAnatomicalSite('Leg', 'Foot', 'Toe')", values));
            Assert.Equal(4.5, Expr.Evaluate<double>("GetSummaryArea('f1')", values));
            // A summary key that is missing gives null, not 0.
            Assert.Null(Expr.Evaluate<object>("GetSummaryArea('f2')", values));
        }

        [Fact]
        public void Evaluate_refuses_variables_of_other_types_unless_told_to_skip_them()
        {
            var values = new Dictionary<string, object> { { "a", 1.0 }, { "b", new object() } };

            // A variable whose type is not supported makes the whole evaluation throw, even though
            // the formula never uses it.
            Assert.Throws<ArgumentException>(() => Expr.Evaluate<double>("a + 1", values));
            // Passing true skips such variables instead.
            Assert.Equal(2.0, Expr.Evaluate<double>("a + 1", values, true));
        }
    }
}
