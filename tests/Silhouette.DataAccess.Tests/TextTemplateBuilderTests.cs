using System;
using System.Collections.Generic;
using Silhouette.Common.Util;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class TextTemplateBuilderTests
    {
        private static TextTemplateBuilder Builder() => new TextTemplateBuilder(
            Unused<IAssessmentTypeDataLoader>.Create(), Unused<IMeasurementCalculator>.Create(),
            Unused<IAssessmentRepository>.Create(), Unused<IPatientNoteRepository>.Create());

        [Fact]
        public void BuildHandsOverTheContextWithItsFormatsAndStartsAfresh()
        {
            var builder = Builder();

            // Init starts a context, Add puts entries in it, and Build hands it over.
            TextTemplateContext context = builder.Init("yyyy-MM-dd", "yyyy-MM-dd HH:mm").AddWound(null).Build();

            Assert.Equal("yyyy-MM-dd", context.DateFormat);
            Assert.Equal("yyyy-MM-dd HH:mm", context.DateTimeFormat);
            // A null wound is kept as a null entry under "wound".
            Assert.Null(context["wound"]);
            // A null format falls back to the date format, so the time of day is dropped.
            Assert.Equal("2024-02-29", context.FormatDateTime(new DateTime(2024, 2, 29, 13, 5, 0), null));
            // Build hands the context over and leaves the builder empty, so Build or Add without a
            // new Init throws.
            Assert.Throws<InvalidOperationException>(() => builder.Build());
            Assert.Throws<InvalidOperationException>(() => builder.AddWound(null));
        }

        [Fact]
        public void FormatsNotGivenComeFromTheOrganisationSettings()
        {
            // Init without formats takes both from the organisation settings.
            TextTemplateContext context = Builder().Init().Build();

            Assert.Equal(Silhouette.Shared.Settings.OrganisationSettings.Instance.DateFormat, context.DateFormat);
            Assert.Equal(Silhouette.Shared.Settings.OrganisationSettings.Instance.DateTimeFormat, context.DateTimeFormat);
        }

        [Fact]
        public void AWoundNoteAndAPatientNoteWithTheSameVariableNameKeepTheWoundNote()
        {
            var typeId = Guid.NewGuid();
            var set = AttributeSet.Load(new AttributeSet_rowdata());
            // One attribute type, with variable name history, is shared by the wound note and the
            // patient note.
            set.AttributeTypes = new[] { AttributeType.Load(new AttributeType_rowdata { id = typeId, variableName = "history", dataType = (int)AttributeTypeDataType.Text }) };
            var data = new AssessmentTypeData(AssessmentTypeVersion.Load(new AssessmentTypeVersion_rowdata()), new[] { set }, new TimelineSummary[0]);
            // Answering matches by method name, so any overload named Get returns this data.
            var loader = Answering<IAssessmentTypeDataLoader>.Create(new Dictionary<string, Func<object[], object>> { ["Get"] = args => data });
            var assessments = Answering<IAssessmentRepository>.Create(new Dictionary<string, Func<object[], object>>
            {
                ["GetWoundAttributesBySeriesId"] = args => new List<WoundAttribute> { WoundAttribute.Load(new WoundAttribute_rowdata { attributeTypeFk = typeId, value = "from the wound" }) }
            });
            var patientNotes = Answering<IPatientNoteRepository>.Create(new Dictionary<string, Func<object[], object>>
            {
                ["GetByPatient"] = args => new[] { PatientNote.Load(new PatientNote_rowdata()) },
                ["GetPatientAttributes"] = args => new[] { PatientAttribute.Load(new PatientAttribute_rowdata { attributeTypeFk = typeId, value = "from the patient" }) }
            });
            var builder = new TextTemplateBuilder(loader, Unused<IMeasurementCalculator>.Create(), assessments, patientNotes);

            TextTemplateContext context = builder.Init().AddAssessmentNotes(Series.Load(new Series_rowdata())).Build();

            // For the same variable name, the wound note's value wins over the patient note's.
            Assert.Equal("from the wound", context["notes"].GetValue("history", null));
        }
    }
}
