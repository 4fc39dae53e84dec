using System;
using System.Collections.Generic;
using Silhouette.Common.Measurements;
using Silhouette.Common.Util;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class DataBinderTests
    {
        private class Wound
        {
            public string Label { get; set; }
            public double? Area { get; set; }
            public List<DateTime> Dates { get; set; }
        }

        private class Model
        {
            public Wound Wound { get; set; }
            public TextTemplateContext Context { get; set; }
        }

        /// <summary>
        /// Gives "-" for a null value, otherwise "type=value", so the asserts show whether the
        /// measurement path ran.
        /// </summary>
        private static string Measurement(MeasurementTypes type, double? value) => value == null ? "-" : type + "=" + value;

        [Fact]
        public void EvalString_fills_bindings_and_macros_in_template_text()
        {
            var context = new TextTemplateContext("dd/MM/yyyy", "dd/MM/yyyy HH:mm");
            context["patient"] = new TextTemplateValueProvider(new Dictionary<string, object> { { "lastname", "Smith" } });
            var model = new Model { Wound = new Wound { Label = "A", Area = 2.5, Dates = new List<DateTime> { new DateTime(2020, 5, 6) } }, Context = context };

            // An unknown property renders as empty text, and text outside the braces, such as
            // "#FF0000", is copied as it is.
            var text = DataBinder.EvalString("{patient,lastname}: {Wound.Label} {Wound.Area:Area} {Wound.Dates[0]:date} {Wound.Missing}#FF0000", model, "dd/MM/yyyy", "dd/MM/yyyy HH:mm", Measurement, context);

            // ":date" takes the date format passed in, so 6 May 2020 becomes 06/05/2020.
            Assert.Equal("Smith: A Area=2.5 06/05/2020 #FF0000", text);
            // Eval with no index returns the list instance itself, not a copy.
            Assert.Same(model.Wound.Dates, DataBinder.Eval(model, "Wound.Dates", "d", "g", Measurement));
            // An index past the end of the list yields null rather than throwing.
            Assert.Null(DataBinder.Eval(model, "Wound.Dates[3]", "d", "g", Measurement));
            // Area is null, so this checks that a null value still goes to the delegate, which
            // gives "-".
            Assert.Equal("-", DataBinder.Eval(new Model { Wound = new Wound() }, "Wound.Area:area", "d", "g", Measurement));
        }
    }
}
