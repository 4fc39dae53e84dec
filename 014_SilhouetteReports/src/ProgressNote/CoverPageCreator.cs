/*
 * Builds the cover section of a progress note PDF. It loads the patient and those notes whose type
 * is among the requested note types, strips Information-type data from every note set, and looks
 * up the unit the note was created in. It passes all of this to a ProgressNoteCoverPage that
 * renders into the caller's stream. The result, with the table-of-contents link rectangles and
 * bookmark page numbers, is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.SingleAssessment;
using Silhouette.Reports.SingleAssessment.Model;

namespace Silhouette.Reports.ProgressNote
{
    public class CoverPageCreator : ICoverPageCreator
    {
        private readonly IReportNoteDataAccess repository;
        private readonly IModelGenerator modelGenerator;
        private readonly IDateTimeZoneProvider timeZoneProvider;
        private readonly IUnitRepository unitRepository;

        public CoverPageCreator(IReportNoteDataAccess repository, IModelGenerator modelGenerator, IDateTimeZoneProvider timeZoneProvider, IUnitRepository unitRepository)
        {
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.modelGenerator = modelGenerator ?? throw new ArgumentNullException(nameof(modelGenerator));
            this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
        }

        public ProgressNoteCoverPage.CoverPageResult Create(ProgressNoteRevision progressNote, IReadOnlyList<AssessmentType> patientNoteTypes, IReadOnlyList<Series> assessments, ReportSettings reportSettings, Stream output)
        {
            if (progressNote == null)
            {
                throw new ArgumentNullException(nameof(progressNote));
            }
            if (reportSettings == null)
            {
                throw new ArgumentNullException(nameof(reportSettings));
            }
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            // The zone comes from the revision's stored zone id and is used both for the note
            // query and by the cover page.
            var timeZone = timeZoneProvider.GetZoneOrNull(progressNote.TimeZoneId);
            var patient = Patient.Load(progressNote.PatientId);
            // The filter keeps a note only when its assessment type id appears among
            // patientNoteTypes; the id projection is re-evaluated for each note tested.
            var patientNotes = repository.GetPatientNotes(patient, timeZone, f => patientNoteTypes.Select(p => p.Id).Contains(f.AssessmentTypeId));

            var unit = unitRepository.Get(progressNote.CreatedInUnitId, true);
            foreach (var noteSet in patientNotes)
            {
                // Each set's Data array is replaced in place, so the cover page never receives
                // Information attributes.
                noteSet.Data = noteSet.Data.Where(data => data.Type != Silhouette.DataAccess.DataTypes.AttributeTypeDataType.Information).ToArray();
            }

            // Disposing the cover page after Generate releases any customer logo bitmap it loaded,
            // once output has been fully written.
            using (var generator = new ProgressNoteCoverPage(patient, patientNotes, reportSettings, timeZone, modelGenerator, progressNote, assessments, unit))
            {
                return generator.Generate(output);
            }
        }
    }
}
