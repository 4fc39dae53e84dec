using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NodaTime;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.SingleAssessment;

namespace Silhouette.Reports.Tests
{
    /// <summary>
    /// Answers an interface's calls by method name; any other call fails naming itself.
    /// </summary>
    internal static class Stub
    {
        /// <summary>
        /// Duplicate method names make ToDictionary throw. Overloads share one answer, because
        /// matching uses the name only.
        /// </summary>
        public static T Of<T>(params (string Method, Func<object[], object> Answer)[] answers) where T : class
        {
            var table = answers.ToDictionary(a => a.Method, a => a.Answer);
            return Fake<T>.Create((method, args) => table.TryGetValue(method.Name, out var answer)
                ? answer(args)
                : throw new NotSupportedException($"{typeof(T).Name}.{method.Name} is not stubbed"));
        }
    }

    /// <summary>
    /// One patient with one wound assessment, held in the in-memory database, and the services the report classes are
    /// built from.
    /// </summary>
    internal sealed partial class ReportWorld : IDisposable
    {
        public static readonly DateTimeZone Zone = DateTimeZoneProviders.Tzdb["Europe/London"];

        /// <summary>
        /// The world disposes of this database when it is disposed.
        /// </summary>
        public readonly FakeDatabase Db = new FakeDatabase();
        public readonly Unit_rowdata UnitRow = new Unit_rowdata { id = Guid.NewGuid(), name = "Ward 7", address = "1 Hospital Road" };
        public readonly Patient_rowdata PatientRow;
        public readonly AssessmentTypeVersion_rowdata VersionRow = new AssessmentTypeVersion_rowdata { id = Guid.NewGuid(), assessmentTypeFk = Guid.NewGuid(), name = "Wound Assessment", IsAllNotesIncluded = true };
        public readonly Series_rowdata SeriesRow;
        public readonly List<Series_rowdata> Assessments = new List<Series_rowdata>();

        public ReportWorld()
        {
            // PatientRow is set here rather than in an initializer because a field initializer
            // can't read UnitRow.
            PatientRow = new Patient_rowdata { id = Guid.NewGuid(), domainId = "MRN-4711", firstName = "Jane", lastName = "Smith", unitFk = UnitRow.id };
            // The world's own assessment, at 4 March 2026 10:30 London time. AddNote always writes
            // to it.
            SeriesRow = NewAssessment(new LocalDateTime(2026, 3, 4, 10, 30));
            // The patient detail types carry the fixed PatientAttributeTypes keys instead of fresh
            // ones.
            AddAttributeType("Patient Details", "First Name", AttributeTypeDataType.Text, PatientAttributeTypes.FirstName);
            AddAttributeType("Patient Details", "Last Name", AttributeTypeDataType.Text, PatientAttributeTypes.LastName);
            AddAttributeType("Patient Details", "Hospital Number", AttributeTypeDataType.Text, PatientAttributeTypes.PatientId);

            // The lambdas read Assessments and AssessmentValues at call time, so assessments and
            // notes added later are found.
            Db.On("Unit.select", a => (Guid)a[0] == UnitRow.id ? UnitRow : null)
              .On("Patient.select", a => (Guid)a[0] == PatientRow.id ? PatientRow : null)
              .On("Series.select", a => Assessments.FirstOrDefault(s => s.id == (Guid)a[0]))
              .On("Wound.select", a => null)
              .On("Order.SelectByAssessment", a => new List<Order_rowdata>())
              .On("ImageCapture.SelectBySeries", a => new List<ImageCapture_rowdata>())
              .On("WoundAttribute.SelectBySeries", a => AssessmentValues.Where(v => v.seriesFk == (Guid)a[0]).ToList())
              .On("AssessmentTypeVersion.select", a => VersionRow)
              .On("PatientNote.SelectByPatientAndAssessmentType", a => null)
              .On("PatientAttribute.SelectByPatient", a => new List<PatientAttribute_rowdata>());
        }

        public Series_rowdata NewAssessment(LocalDateTime date)
        {
            var row = new Series_rowdata { patientFk = PatientRow.id, assessmentTypeVersionFk = VersionRow.id, createdInUnitFk = UnitRow.id };
            // Lenient resolution maps a skipped or ambiguous local time to an instant instead of
            // throwing.
            row.CreationDate = date.InZoneLeniently(Zone);
            Assessments.Add(row);
            return row;
        }

        /// <summary>
        /// Each read loads a new Series from the same row.
        /// </summary>
        public Series Series => Series.Load(SeriesRow);

        /// <summary>The note values of the assessment, by attribute type.</summary>
        public readonly List<WoundAttribute_rowdata> AssessmentValues = new List<WoundAttribute_rowdata>();

        /// <summary>The attribute sets of the assessment type: the patient details and the wound notes.</summary>
        public readonly List<AttributeSet> Sets = new List<AttributeSet>();

        public AttributeType AddAttributeType(string setName, string name, AttributeTypeDataType type, Guid? key = null, string visibilityExpression = null)
        {
            // The first use of a set name creates the set and its empty type list.
            var set = Sets.FirstOrDefault(s => s.Name == setName);
            if (set == null)
            {
                set = AttributeSet.Load(new AttributeSet_rowdata { id = Guid.NewGuid(), name = setName, attributeSetKey = Guid.NewGuid() });
                set.AttributeTypes = new List<AttributeType>();
                Sets.Add(set);
            }

            var attributeType = AttributeType.Load(new AttributeType_rowdata
            {
                id = Guid.NewGuid(), name = name, dataType = (int)type, attributeSetFk = set.Id, isVisible = true, orderIndex = set.AttributeTypes.Count,
                attributeTypeKey = key ?? Guid.NewGuid(), variableName = name.ToLowerInvariant().Replace(" ", ""), visibilityExpression = visibilityExpression
            });
            set.AttributeTypes = set.AttributeTypes.Concat(new[] { attributeType }).ToList();
            return attributeType;
        }

        public void AddNote(AttributeType attributeType, string value)
        {
            AssessmentValues.Add(new WoundAttribute_rowdata { id = Guid.NewGuid(), seriesFk = SeriesRow.id, attributeTypeFk = attributeType.Id, value = value });
        }

        /// <summary>
        /// Built on each read, so it reflects every type added so far.
        /// </summary>
        public AssessmentTypeData Definition => new AssessmentTypeData(AssessmentTypeVersion.Load(VersionRow), Sets, new List<TimelineSummary>());

        /// <summary>
        /// Get and GetActiveOrNull both answer the same current definition.
        /// </summary>
        public IAssessmentTypeDataLoader Loader => Stub.Of<IAssessmentTypeDataLoader>(("Get", a => Definition), ("GetActiveOrNull", a => Definition));

        /// <summary>
        /// This stub has no answers, so any measurement call throws. Tests that need measurements
        /// pass their own calculator through NotesWith.
        /// </summary>
        public IMeasurementCalculator Calculator => Stub.Of<IMeasurementCalculator>();

        public IPatientNoteRepository PatientNotes => Stub.Of<IPatientNoteRepository>(("GetByPatientAndAssessmentType", a => PatientNote.Load(new PatientNote_rowdata { patientFk = PatientRow.id, assessmentTypeVersionFk = VersionRow.id })));

        public ReportNoteDataAccess Notes => NotesWith(Calculator);

        /// <summary>
        /// The expression mapper stub stores each value under its type's variable name. Visibility
        /// expressions read that dictionary.
        /// </summary>
        public ReportNoteDataAccess NotesWith(IMeasurementCalculator calculator) => new ReportNoteDataAccess(
            Stub.Of<IPatientToPatientAttributeMapper>(("MapPatientToAttributes", a => new List<PatientAttribute_rowdata>())),
            Stub.Of<IWoundRepository>(),
            Stub.Of<IOrderRepository>(),
            Stub.Of<IEncounterRepository>(),
            calculator,
            Stub.Of<IAssessmentRepository>(("GetAssessmentSignature", a => null), ("GetCurrentOrActivePatientNoteAssessmentTypeVersions", a => new List<AssessmentTypeVersion>())),
            Loader,
            Stub.Of<IAnatomyRepository>(),
            Stub.Of<IAttributeExpressionMapper>(("Add", a => { ((Dictionary<string, object>)a[0])[((AttributeType)a[1]).VariableName] = a[2]; return null; }), ("AddImageCapture", a => { ((Dictionary<string, object>)a[0])[((AttributeType)a[1]).VariableName] = a[2]; return null; })));

        public void Dispose() => Db.Dispose();
    }
}
