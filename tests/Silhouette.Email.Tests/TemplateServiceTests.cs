using System.Text;
using Silhouette.Email.Template;
using Silhouette.Email.Template.Models;
using Xunit;

namespace Silhouette.Email.Tests
{
    public class TemplateServiceTests
    {
        [Fact]
        public void Parse_renders_a_template_with_an_assessment_model()
        {
            var assessment = new Assessment
            {
                DateDisplay = "13/12/2026",
                Patient = new Patient { UnitName = "Ward 3" },
                AssessmentType = new AssessmentType { Name = "Wound assessment" },
                NoteGroups = new[]
                {
                    new NoteGroup
                    {
                        Name = "Details",
                        Notes = new[] { new Note { Name = "Cause", VariableName = "cause", Value = "Pressure" } }
                    }
                }
            };
            // The first line declares the model type. "CAUSE" differs only in case from the note's
            // Name and VariableName, so the note lookup must ignore case.
            const string Template = "@model Silhouette.Email.Template.Models.Assessment\n"
                + "<html><body><h1>@Model.AssessmentType.Name</h1><p>@Model.Patient.UnitName, @Model.DateDisplay</p>\n"
                + "@foreach (var group in Model.NoteGroups)\n{\n    <h2>@group.Name</h2>\n}\n"
                + "<p>@Model.GetNote(\"CAUSE\").Name: @Model.GetNote(\"CAUSE\").Value</p></body></html>";

            var response = new TemplateService().Parse(Template, assessment);

            Assert.True(response.IsValid, response.ParseError);
            Assert.Contains("<h1>Wound assessment</h1><p>Ward 3, 13/12/2026</p>", response.ParsedHtml);
            Assert.Contains("<h2>Details</h2>", response.ParsedHtml);
            Assert.Contains("<p>Cause: Pressure</p>", response.ParsedHtml);
        }

        [Fact]
        public void Parse_renders_a_template_with_a_password_reset_model_encoding_its_values()
        {
            var passwordReset = new PasswordReset
            {
                FirstName = "Ann",
                LastName = "Smith & Co",
                ResetLink = "https://central.example.org/reset?token=a&user=b",
                ExpirationMinutes = 30
            };
            // GetTemplateString turns the raw bytes into template text before parsing.
            var template = new TemplateService().GetTemplateString(Encoding.UTF8.GetBytes(
                "@model Silhouette.Email.Template.Models.PasswordReset\n"
                + "<html><body><p>Dear @Model.Name,</p><p><a href=\"@Model.ResetLink\">Reset</a> within @Model.ExpirationMinutes minutes.</p></body></html>"));

            var response = new TemplateService().Parse(template, passwordReset);

            Assert.True(response.IsValid, response.ParseError);
            // Model values are HTML-encoded, including the ampersand inside the href. Name joins
            // FirstName and LastName with a space.
            Assert.Equal(
                "<html><body><p>Dear Ann Smith &amp; Co,</p><p><a href=\"https://central.example.org/reset?token=a&amp;user=b\">Reset</a> within 30 minutes.</p></body></html>",
                response.ParsedHtml);
        }

        [Fact]
        public void Parse_returns_template_errors_and_malformed_html_as_invalid()
        {
            var model = new PasswordReset { FirstName = "Ann" };

            // Three ways to fail: an unknown member, an unclosed code block and a mismatched
            // closing tag. In each case IsValid is false and ParseError names the cause.
            var unknownMember = new TemplateService().Parse("<p>@Model.NoSuchMember</p>", model);
            var unbalanced = new TemplateService().Parse("<p>@{ var name = Model.Name; </p>", model);
            var malformed = new TemplateService().Parse("<p>@Model.Name</div>", model);

            Assert.False(unknownMember.IsValid);
            Assert.Contains("NoSuchMember", unknownMember.ParseError);
            Assert.False(unbalanced.IsValid);
            Assert.Contains("\"}\"", unbalanced.ParseError);
            Assert.False(malformed.IsValid);
            // Malformed HTML gives no output at all, and the error names the tag that was
            // expected.
            Assert.Null(malformed.ParsedHtml);
            Assert.Contains("</p>", malformed.ParseError);
        }
    }
}
