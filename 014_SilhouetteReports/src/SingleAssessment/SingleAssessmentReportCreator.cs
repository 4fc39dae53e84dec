/*
 * Gathers everything a single-assessment report needs for one series and hands it to
 * SingleSessionReport, which renders a PDF into the given stream. It loads the assessment type,
 * signature, patient, wound and their notes, and resolves the date-of-birth label. An order or
 * encounter is included only when exactly one is linked. The created report is disposed once
 * generation finishes.
 */
namespace Silhouette.Reports.SingleAssessment
{
    using System;
    using System.IO;
    using System.Linq;
    using DataAccess;
    using DataAccess.AttributeData;
    using DataAccess.Domain;
    using DataAccess.Measurements;
    using Model;
    using NodaTime;
    using log4net;

    public class SingleAssessmentReportCreator : ISingleAssessmentReportCreator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SingleAssessmentReportCreator));

        private readonly IReportNoteDataAccess repository;
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IModelGenerator modelGenerator;

        public SingleAssessmentReportCreator(
            IReportNoteDataAccess repository,
            IMeasurementCalculator measurementCalculator,
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IModelGenerator modelGenerator)
        {
            // All four dependencies are required; a null one makes construction fail.
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.modelGenerator = modelGenerator ?? throw new ArgumentNullException(nameof(modelGenerator));
        }

        /// <summary>
        /// Returns the report's creation date as produced by the model. Every argument is required
        /// and is checked before any data is loaded.
        /// </summary>
        public DateTime Create(Series series, DateTimeZone assessmentTimeZone, ReportSettings reportSettings, Stream output)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (assessmentTimeZone == null)
            {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            if (reportSettings == null)
            {
                throw new ArgumentNullException(nameof(reportSettings));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            var assessmentTypeData = this.assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);
            var assessmentSignature = this.repository.GetAssessmentSignature(series.Id);
            var patient = Patient.Load(series.Row.patientFk);
            var wound = Wound.Load(series.WoundFk);

            var patientNotes = this.repository.GetPatientNotes(patient, assessmentTimeZone, null);
            var assessmentNotes = this.repository.GetAssessmentNotes(series, assessmentTimeZone);
            // A series with no loaded wound gets an empty array of wound notes rather than null.
            var woundNotes = wound != null ? this.repository.GetWoundNotes(wound.Id, series, assessmentTimeZone) : new ReportNoteSet[0];

            // The label defaults to this fixed text and is replaced by the assessment type's own
            // name for the date-of-birth attribute when the type defines one. The settings object
            // passed in is modified.
            reportSettings.DateOfBirthLabel = "Date of Birth";
            if (assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(PatientAttributeTypes.DateOfBirth, out var attributeType))
            {
                reportSettings.DateOfBirthLabel = attributeType.Name;
            }

            Model.ReportOrder reportOrder = null;
            Model.ReportEncounter reportEncounter = null;
            var orders = Order.SelectByAssessment(series.Id);
            // Encounter ids are deduplicated, so several orders that share one encounter still
            // count as a single encounter.
            var linkedEncounterIds = orders.Select(order => order.EncounterId).Distinct().ToArray();

            // Only a single linked order is reported; with none the order stays null, and with two
            // or more it is left out and logged.
            if (orders.Count == 1)
            {
                var order = orders.Single();
                reportOrder = this.repository.GetReportOrder(order, assessmentTimeZone);
            }
            else if (orders.Count > 1)
            {
                Log.Info($"Assessment '{series.Id}' has multiple ({orders.Count}) orders linked to it. The linked orders will not be included in the report because the report only supports a single order.");
            }

            // Decided separately from the order count: two orders on the same encounter drop the
            // order but keep the encounter, because the distinct id count is 1.
            if (linkedEncounterIds.Length == 1)
            {
                var encounter = Encounter.Load(linkedEncounterIds.Single());
                reportEncounter = this.repository.GetReportEncounter(encounter, assessmentTimeZone);
            }
            else if (linkedEncounterIds.Length > 1)
            {
                Log.Info($"Assessment '{series.Id}' has multiple ({linkedEncounterIds.Length}) encounters linked to it via the linked orders. The encounters will not be included in the report because the report only supports a single encounter.");
            }

            // Disposed when Create returns, after Generate has written to output, which releases
            // the bitmaps the report holds.
            using var report = new SingleSessionReport(
                patient: patient,
                wound: wound,
                series: series,
                reportOrder: reportOrder,
                reportEncounter: reportEncounter,
                patientNotes: patientNotes,
                assessmentNotes: assessmentNotes,
                woundNotes: woundNotes,
                reportSettings: reportSettings,
                assessmentTimeZone: assessmentTimeZone,
                measurementCalculator: this.measurementCalculator,
                modelGenerator: this.modelGenerator,
                assessmentSignature);

            return report.Generate(output);
        }
    }
}
