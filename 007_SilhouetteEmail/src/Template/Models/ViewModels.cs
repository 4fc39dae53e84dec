/*
 * Plain data models passed to template parsing: a patient with its note groups, a user with
 * organisation links, a wound, and the parse outcome. Only Patient has behaviour, forwarding note
 * and note group lookups to Helper over its own NoteGroups.
 */
using System;
using System.Collections.Generic;
using Silhouette.Email.Template.Models;

namespace Silhouette.Email.Template.Models
{
    public class Patient
    {
        public Guid Id { get; set; }
        public IEnumerable<NoteGroup> NoteGroups { get; set; }
        public string UnitName { get; set; }

        public Patient()
        {
            // An empty array rather than null lets lookups and template loops run on a patient
            // that was given no note groups.
            NoteGroups = new NoteGroup[0];
        }

        /// <summary>
        /// Looks up a note across every group by its variable name; what comes back when nothing
        /// matches is up to Helper.
        /// </summary>
        public Note GetNote(string noteVariableName)
        {
            return Helper.FindNote(NoteGroups, noteVariableName);
        }

        public NoteGroup GetNoteGroup(string noteGroupName)
        {
            return Helper.FindNoteGroup(NoteGroups, noteGroupName);
        }
    }
    public class SilhouetteOrganisation
    {
        public string SilhouetteCentralUrl { get; set; }
        public string SilhouetteConnectDownloadUrl { get; set; }
        public string SilhouetteHelpUrl { get; set; }
    }
    public class TemplateParseResponse
    {
        public bool IsValid { get; set; }
        public string ParseError { get; set; }
        public string ParsedHtml { get; set; }
    }
    public class User
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public SilhouetteOrganisation Silhouette { get; set; }
    }
    public class Wound
    {
        public Guid Id { get; set; }
        public Guid AnatomyId { get; set; }
        public string AbbreviatedText { get; set; }
        public string AuxText { get; set; }
        public int XCoordinate { get; set; }
        public int YCoordinate { get; set; }
        public int Index { get; set; }
        public string Label { get; set; }
        public WoundState CurrentWoundState { get; set; }
    }
}
