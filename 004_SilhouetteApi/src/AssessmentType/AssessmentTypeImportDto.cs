/*
 * Defines the XML shape of an assessment type inside an import/export package. The root element is
 * named AssessmentType, scalar values are attributes, and attribute sets, timeline summaries and
 * actions are wrapped arrays. The report template is a child element. Export fills this object
 * from a stored version, and import reads it back to rebuild the draft.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    [XmlRoot("AssessmentType")]
    public class AssessmentTypeImportDto
    {
        [XmlAttribute("assessmentTypeId")]
        public Guid AssessmentTypeId { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("type")]
        public AssessmentType.Type Type { get; set; }

        /// <summary>
        /// XmlSerializer skips the enum-typed property; its value travels through
        /// ApplicationRightsInt32 as a plain number.
        /// </summary>
        [XmlIgnore]
        public AssessmentType.ApplicationRights ApplicationRights { get; set; }

        /// <summary>
        /// Casts to and from the enum, so the XML holds the raw integer value of the rights.
        /// Integers that match no named enum member still round-trip unchanged. The attributes hide
        /// the property from editors and designers.
        /// </summary>
        [XmlAttribute("applicationRights")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public int ApplicationRightsInt32
        {
            get => (int)ApplicationRights;
            set => ApplicationRights = (AssessmentType.ApplicationRights)value;
        }

        [XmlArray("attributeSets"), XmlArrayItem("attributeSet")]
        public AttributeSetImportDto[] AttributeSets { get; set; }

        [XmlArray("timelineSummaries"), XmlArrayItem("timelineSummary")]
        public TimelineSummaryImportDto[] TimelineSummaries { get; set; }

        [XmlArray("assessmentActions"), XmlArrayItem("assessmentAction")]
        public AssessmentActionImportDto[] AssessmentActions { get; set; }

        [XmlAttribute("reportNameTemplate")]
        public string ReportNameTemplate { get; set; }

        [XmlElement("reportTemplate")]
        public ReportTemplateImportDto ReportTemplate { get; set; }

        [XmlAttribute("abbreviation")]
        public string Abbreviation { get; set; }

        [XmlAttribute("canIncludeInProgressNote")]
        public bool CanIncludeInProgressNote { get; set; }

        /// <summary>
        /// Defaults to true. When an imported document has no isAllNotesIncluded attribute, the
        /// value stays true instead of the bool default of false.
        /// </summary>
        [XmlAttribute("isAllNotesIncluded")]
        public bool IsAllNotesIncluded { get; set; } = true;
    }
}
