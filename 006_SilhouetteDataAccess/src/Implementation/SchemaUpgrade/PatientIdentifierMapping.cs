using System;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    /// <summary>
    /// Names the one patient identifier type that becomes Patient.domainId in the 17.3 to 17.4 upgrade.
    /// </summary>
    public class PatientIdentifierMapping
    {
        public Guid Id { get; }
        public string Label { get; }

        public PatientIdentifierMapping(Guid id, string label)
        {
            Id = id;
            Label = label;
        }
    }
}
