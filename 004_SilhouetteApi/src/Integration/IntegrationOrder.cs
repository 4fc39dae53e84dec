using System.Xml.Serialization;

namespace Silhouette.Api.Integration
{
    public class IntegrationOrder : IntegrationModelBase
    {
        public IntegrationEncounterIdentifier EncounterIdentifier { get; set; }

        public int DefinitionVersion { get; set; }

        // Limit the number of observations that can be recorded for this order
        [XmlElement(IsNullable = true)]
        public int? MaxAssessments { get; set; }

        /// <summary>
        /// The setter turns null into an empty collection, so Notes is never null.
        /// </summary>
        private NoteFieldCollection notes = new NoteFieldCollection();

        public NoteFieldCollection Notes
        {
            get { return this.notes; }
            set { this.notes = value ?? new NoteFieldCollection(); }
        }

        //Status of the order: ['requested', 'onhold', 'cancelled', 'completed', 'discontinued']
        public string OrderId { get; set; } = string.Empty;
        /// <summary>
        /// Empty strings by default, not null, so these serialise as empty elements.
        /// </summary>
        public string Status { get; set; } = string.Empty;
        public string ScheduledDateUtc { get; set; } = string.Empty;

        // Description of the Order
        public string Description { get; set; } = string.Empty;

        // Suggested type of assessment to use. Like 'Wound Assessment'
        public string ExpectedAssessmentType { get; set; } = string.Empty;
    }
}
