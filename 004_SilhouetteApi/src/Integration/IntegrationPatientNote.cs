/*
 * Notes for one assessment type and definition version. Assigning null to Notes stores an empty
 * collection instead, so Notes is never null.
 */
using System;

namespace Silhouette.Api.Integration
{
    public class IntegrationPatientNote
    {
        private NoteFieldCollection notes = new NoteFieldCollection();
        public Guid? AssessmentTypeId { get; set; }
        public int DefinitionVersion { get; set; }
        public NoteFieldCollection Notes
        {
            get { return this.notes; }
            set { this.notes = value ?? new NoteFieldCollection(); }
        }
    }
}
