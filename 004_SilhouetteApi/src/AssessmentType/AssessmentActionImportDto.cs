using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Silhouette.DataAccess.Domain;


namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    ///     Encapsulates an assessment action to import from an XML document.
    /// </summary>
    [XmlRoot("assessmentAction")]
    public class AssessmentActionImportDto
    {
        /// <summary>
        ///     Gets or sets the unique id of the assessment action.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public Guid Id { get; set; }

        /// <summary>
        ///     Gets or sets the name of the assessment action.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the description of the assessment action.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute("description")]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets the status of the assessment action (See <see cref="AssessmentActionStatus" />).
        /// </summary>
        /// <value>The status.</value>
        [XmlAttribute("status")]
        public short Status { get; set; }

        /// <summary>
        ///     Gets or sets the trigger type of the assessment action (See <see cref="ActionTriggerType" />).
        /// </summary>
        /// <value>The type.</value>
        [XmlAttribute("triggerType")]
        public int TriggerType { get; set; }

        /// <summary>
        ///     Gets or sets the condition for accepting an assessment into the assessment action.
        /// </summary>
        /// <value>The expressions.</value>
        [XmlAttribute("condition")]
        [DefaultValue("")]
        public string Condition { get; set; }

        /// <summary>
        ///     Gets or sets whether to send the output email(s) to all Units (or just the Unit on the selected assessment).
        /// </summary>
        /// <value>The AllUnits flag.</value>
        [XmlAttribute("allUnits")]
        public bool AllUnits { get; set; }

        /// <summary>
        ///     Gets or sets the units on the assessment associated with this assessment action.
        /// </summary>
        /// <value>The units.</value>
        [XmlArray("units")]
        [XmlArrayItem("unit")]
        public UnitImportDto[]? Units { get; set; }

        /// <summary>
        ///     Encapsulates an email template to use for an Assessment Action.
        /// </summary>
        [XmlElement("outputEmail")]
        public ActionOutputEmailImportDto OutputEmail { get; set; }

        /// <summary>
        /// Cast from action.Type on export.
        /// </summary>
        [XmlAttribute("outputType")]
        public int OutputType { get; set; }
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="AssessmentActionImportDto" /> class.
        /// </summary>
        public AssessmentActionImportDto()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AssessmentActionImportDto" /> class.
        /// </summary>
        /// <param name="action">The Assessment Action.</param>
        /// <param name="units">The units.</param>
        public AssessmentActionImportDto(
            AssessmentAction action,
            IList<Unit> units)
        {
            // Simple properties
            AllUnits = action.AllUnits ?? false;
            Condition = action.Condition;
            Description = action.Description;
            Status = (short)action.Status;
            Id = action.Id;
            Name = action.Name;
            OutputType = (int)action.Type;
            TriggerType = (int)action.TriggerType;

            // Units stays null when there are none, so the units element is left out rather than
            // written empty.
            if (units != null && units.Any())
            {
                Units = units.Select(unit => new UnitImportDto(unit)).ToArray();
            }
            
            // The output email is never filled from the action here, so exports built by this
            // constructor carry no outputEmail.
            OutputEmail = null;
        }
    }

    /// <summary>
    ///     Encapsulates the output email of an assessment action.
    /// </summary>
    [XmlRoot("actionOutputEmail")]
    public class ActionOutputEmailImportDto
    {
        /// <summary>
        ///     Gets or sets whether to attach a report to the output email.
        /// </summary>
        /// <value>The attach report flag.</value>
        [XmlAttribute("attachReport")]
        [DefaultValue(false)]
        public bool AttachReport { get; set; }
        
        /// <summary>
        /// Our email template for this output email. Might be null if we don't have one, or if we're serializing and have no email template (we export them to XML but they are not required to be in the XML).
        /// </summary>
        [XmlElement("emailTemplate")]
        public EmailTemplateImportDto? EmailTemplate { get; set; }

        /// <summary>
        /// Our recipient groups for this output email.
        /// </summary>
        [XmlArray("recipientGroups")]
        [XmlArrayItem("recipientGroup")]
        public RecipientGroupImportDto[]? RecipientGroups { get; set; }
    }

    /// <summary>
    /// Identifies an email template file by Id and file name, along with its subject.
    /// </summary>
    [XmlRoot("emailTemplate")]
    public class EmailTemplateImportDto
    {
        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttribute("fileName")]
        public string FileName { get; set; }
        
        [XmlAttribute("displayFilename")]
        public string DisplayFilename { get; set; }

        [XmlAttribute("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// Required by XmlSerializer for import.
        /// </summary>
        public EmailTemplateImportDto()
        {
        }

        public EmailTemplateImportDto(EmailTemplateFile emailTemplateFile)
        {
            Id = emailTemplateFile.Id;
            FileName = emailTemplateFile.FileName;
            DisplayFilename = emailTemplateFile.DisplayFilename;
            Subject = emailTemplateFile.Subject;
        }
    }

    /// <summary>
    /// Recipient groups are exported by name and description only.
    /// </summary>
    [XmlRoot("recipientGroup")]
    public class RecipientGroupImportDto
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        public RecipientGroupImportDto()
        {
        }

        public RecipientGroupImportDto(RecipientGroup recipientGroup)
        {
            Name = recipientGroup.Name;
            Description = recipientGroup.Description;
        }
    }

    /// <summary>
    /// Units are exported by name only, so the receiving side must resolve them by name.
    /// </summary>
    [XmlRoot("unit")]
    public class UnitImportDto
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        public UnitImportDto()
        {
        }

        public UnitImportDto(Unit unit)
        {
            Name = unit.Name;
        }
    }

    /// <summary>
    /// References a report template by Id and name.
    /// </summary>
    [XmlRoot("reportTemplate")]
    public class ReportTemplateImportDto
    {
        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        public ReportTemplateImportDto()
        {
        }

        public ReportTemplateImportDto(ReportTemplate reportTemplate)
        {
            // The exception is thrown explicitly rather than failing later when Id is read.
            if (reportTemplate == null)
            {
                throw new ArgumentNullException(nameof(reportTemplate));
            }

            Id = reportTemplate.Id;
            Name = reportTemplate.Name;
        }
    }
}
