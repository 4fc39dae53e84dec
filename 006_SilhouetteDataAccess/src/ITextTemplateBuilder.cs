/*
 * A fluent builder for a text template context. Each Add and Init call returns the builder for
 * chaining, and Build returns the context. Init takes optional date and date-time formats.
 */
using System.Collections.Generic;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess
{
    public interface ITextTemplateBuilder
    {
        ITextTemplateBuilder AddPatient(Patient patient);

        ITextTemplateBuilder AddWound(Wound wound);

        ITextTemplateBuilder AddNotes(Series series, Dictionary<string, object> noteValues);

        ITextTemplateBuilder AddAssessmentNotes(Series series);

        ITextTemplateBuilder AddAssessment(Series series);

        ITextTemplateBuilder Init(string dateFormat = null, string dateTimeFormat = null);

        TextTemplateContext Build();
    }
}
