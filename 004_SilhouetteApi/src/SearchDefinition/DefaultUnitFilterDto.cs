using System;
using NodaTime;

namespace Silhouette.Api.SearchDefinition
{
    /// <summary>
    /// A staff user's default unit filter for patient search.
    /// </summary>
    public class DefaultUnitFilterDto
    {
        public Guid[] Units { get; set; }

        public bool ApplyShortlistFilter { get; set; }

        public LocalDate? DateOfBirth { get; set; }
    }
}
