using System.Collections.Generic;
using Silhouette.Common.Util;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class TextTemplateTests
    {
        [Fact]
        public void ExpandString_replaces_each_macro_and_multiplies_list_values()
        {
            object Provider(string source, string path, Dictionary<string, string> parameters)
            {
                if (source == "patient" && path == "lastname") return "Smith";
                if (source == "notes" && path == "site") return new List<string> { "Heel", "Toe" };
                return null;
            }

            // Source and path names are lower-cased before they reach the provider, and the
            // default after the second comma stands in for null.
            var result = TextTemplateStringExpansion.ExpandString("{Patient,LastName}-{notes,site}-{notes,missing,none}", Provider, v => v.ToUpper());

            // Each entry of a list value yields its own result, and the transform applies to every
            // value.
            Assert.Equal(new[] { "SMITH-HEEL-NONE", "SMITH-TOE-NONE" }, result);
        }

        [Fact]
        public void ParseTemplate_numbers_the_macros_and_keeps_their_details()
        {
            var template = "{patient,lastname}_{notes,weight:unit=KG,0}_{patient,lastname}".ParseTemplate();

            // A repeated macro reuses its index in the template, yet each occurrence is still
            // listed, giving three parts.
            Assert.Equal("{0}_{1}_{0}", template.Template);
            Assert.Equal(3, template.Parts.Count);
            Assert.Equal(PartType.Notes, template.Parts[1].Type);
            Assert.Equal("weight", template.Parts[1].VariableName);
            // Text after ':' becomes parameters, and text after the next comma becomes the
            // default.
            Assert.Equal("KG", template.Parts[1].Parameters["unit"]);
            Assert.Equal("0", template.Parts[1].Default);
        }

        [Fact]
        public void Context_expands_a_file_name_template_from_its_providers()
        {
            var context = new TextTemplateContext("yyyy-MM-dd", "yyyy-MM-dd HH:mm");
            context["patient"] = new TextTemplateValueProvider(
                new Dictionary<string, object> { { "lastname", "Smith" } },
                (path, parameters) => path == "dateofbirth" ? context.FormatDateTime(new System.DateTime(1950, 3, 4), parameters) : null);
            context["notes"] = new TextTemplateValueProvider(new Dictionary<string, object> { { "Site", new List<string> { "Heel", "Toe" } } });

            // Dictionary keys match case-insensitively, a list is joined with ", ", and format=
            // overrides the context's date format: 4 March 1950 becomes 04.03.50.
            Assert.Equal("Smith 1950-03-04 04.03.50 Heel, Toe", context.ExpandSingleString("{patient,lastname} {patient,dateofbirth} {patient,dateofbirth:format=dd.MM.yy} {notes,site}"));
            // A source with no provider expands to empty text.
            Assert.Equal("x", context.ExpandSingleString("{wound,label}x"));
        }
    }
}
