using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// The assessment data model for the assessment emails.
    /// </summary>
    public class Assessment
    {
        /// <inheritdoc />
        public Assessment()
        {
            // Starts with an empty array so lookups on a model with no notes find nothing instead
            // of failing.
            this.NoteGroups = new NoteGroup[0];
        }

        /// <summary>
        /// Gets or sets the Guid Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public ZonedDateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the DateTimeDisplay string.
        /// </summary>
        public string DateTimeDisplay { get; set; }

        /// <summary>
        /// Gets or sets the DateDisplay string.
        /// </summary>
        public string DateDisplay { get; set; }

        /// <summary>
        /// Gets or sets the Patient.
        /// </summary>
        public Patient Patient { get; set; }

        /// <summary>
        /// Gets or sets the Wound.
        /// </summary>
        public Wound Wound { get; set; }

        /// <summary>
        /// Gets or sets the AssessmentSignature.
        /// </summary>
        public AssessmentSignature AssessmentSignature { get; set; }

        /// <summary>
        /// Gets or sets the AssessmentType.
        /// </summary>
        public AssessmentType AssessmentType { get; set; }

        /// <summary>
        /// Gets or sets the NoteGroups.
        /// </summary>
        public IEnumerable<NoteGroup> NoteGroups { get; set; }

        /// <summary>
        /// Gets or sets the WoundState.
        /// </summary>
        public WoundState WoundState { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        public Order Order { get; set; }

        /// <summary>
        /// Gets or sets the encounter.
        /// </summary>
        public Encounter Encounter { get; set; }

        /// <summary>
        /// Gets the base url for the application or site.
        /// </summary>
        /// <returns>The base url of the application or site.</returns>
        public string GetRootUrl()
        {
            return EnvironmentVariable.RootUrl;
        }

        /// <summary>
        /// Gets the url for the patient.
        /// </summary>
        /// <returns>The patient url.</returns>
        public string GetPatientUrl()
        {
            // Patient must be set before this is called, or it throws.
            return HttpUtil.JoinUrl(this.GetRootUrl(), "app#/patient/" + this.Patient.Id);
        }

        /// <summary>
        /// Gets the url for the assessment.
        /// </summary>
        /// <returns>The assessment url.</returns>
        public string GetAssessmentUrl()
        {
            // For example, patient P and assessment A give "<root>/app#/patient/P/assessment/A".
            return this.GetPatientUrl() + "/assessment/" + this.Id;
        }

        /// <summary>
        /// Gets the note with the given variable name.
        /// </summary>
        /// <param name="noteVariableName">The variable name of the note to retrieve.</param>
        /// <returns>The note with the given variable name.</returns>
        public Note GetNote(string noteVariableName)
        {
            // Returns null when the note does not exist; templates must handle a missing note.
            return Helper.FindNote(this.NoteGroups, noteVariableName);
        }

        /// <summary>
        /// Gets the note group with the given name.
        /// </summary>
        /// <param name="noteGroupName">The variable name of the note group to retrieve.</param>
        /// <returns>The note group with the given name.</returns>
        public NoteGroup GetNoteGroup(string noteGroupName)
        {
            return Helper.FindNoteGroup(this.NoteGroups, noteGroupName);
        }
    }
}
