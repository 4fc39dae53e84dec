/*
 * Holds image validation settings for the notes definitions export: tracing, optional minimum and
 * maximum image counts with Has flags for templates, and a mutable list of rules.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public class ImageValidation
    {
        public bool CanTrace { get; set; }

        public bool HasMaxImages => MaxImages.HasValue;
        public bool HasMinImages => MinImages.HasValue;

        public int? MaxImages { get; set; }

        public int? MinImages { get; set; }

        public IList<ImageValidationRule> Rules => this.rules;

        private readonly IList<ImageValidationRule> rules = new List<ImageValidationRule>();
    }
}
