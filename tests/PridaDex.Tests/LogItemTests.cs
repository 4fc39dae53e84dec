/*
 * Drives the internal LogItem report builder by reflection. Each test adds section headers and
 * items in order, then reads the assembled text through Value. The helpers look members up by name
 * on every call, so a renamed member fails when the test runs rather than when it builds.
 */
using System;
using System.Reflection;
using PridaDex.Log;
using Xunit;

namespace PridaDex.Tests
{
    /// <summary>
    /// The sections and numbered items of a report's text, through the internal LogItem.
    /// </summary>
    public class LogItemTests
    {
        /// <summary>
        /// LogItem is not visible to this assembly, so it is found by its full name in the assembly
        /// of the public LogFile and built with the single constructor argument 0. xUnit makes a
        /// new test-class instance per test, so no test sees another's items.
        /// </summary>
        private readonly object log = Activator.CreateInstance(typeof(LogFile).Assembly.GetType("PridaDex.Log.LogItem"), 0);

        private void AddHeader(string header)
        {
            log.GetType().GetMethod("AddHeader").Invoke(log, new object[] { header });
        }

        private void AddItem(string item, string value)
        {
            // Every item is added with the third argument set to true.
            log.GetType().GetMethod("AddItem").Invoke(log, new object[] { item, value, true });
        }

        private string Value
        {
            get
            {
                try
                {
                    // Reflection wraps anything the getter throws in a TargetInvocationException.
                    // The catch rethrows the inner exception, so a failing test shows the getter's
                    // own error type.
                    return (string)log.GetType().GetProperty("Value").GetValue(log);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
        }

        [Fact]
        public void Reading_the_value_twice_gives_the_same_text()
        {
            AddHeader("Application");
            AddItem("Name", "Scanner");
            AddItem("Parameters", "/a" + Environment.NewLine + "/b");

            // Building Value must leave the added items as they were, or the second read would
            // give different text.
            Assert.Equal(Value, Value);
        }

        [Fact]
        public void Item_ending_in_a_colon_before_the_next_section_keeps_the_dividers()
        {
            AddHeader("Exception");
            AddItem("Type", "IOException");
            AddItem("Message", "Cannot open file:");
            AddHeader("User");
            AddItem("Name", "ann");

            // The text is split with the same separator it was built with, so indexes 3 and 8
            // address whole lines.
            string[] lines = Value.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            // Comparing a line with a string of dashes of its own length checks that the line
            // holds nothing but dashes. The item value ending in a colon must not disturb these
            // divider lines.
            Assert.Equal(new string('-', lines[3].Length), lines[3]);
            Assert.Equal(new string('-', lines[8].Length), lines[8]);
        }

        [Fact]
        public void Item_ending_in_a_colon_near_the_end_is_kept_with_the_items_after_it()
        {
            AddHeader("Exception");
            AddItem("Type", "IOException");
            AddItem("Message", "Cannot open file:");
            AddItem("Count", "1");

            string value = Value;

            Assert.Contains("Cannot open file:", value);
            // The third item under the first section is numbered 1.3. This checks that the item
            // after the colon-ended message still appears with its number.
            Assert.Contains("1.3 Count", value);
        }
    }
}
