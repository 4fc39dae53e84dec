/*
 * Two unit access columns for one record: a Yes/No flag for all and future units, copied as given,
 * and the accessible unit names joined with "|", which is empty when the list is empty.
 */
using CsvHelper.Configuration.Attributes;
using System.Collections.Generic;

namespace Silhouette.Api.Admin
{
    public class UnitsAccessColumnsCsv
    {
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("All and Future Unit Access")]
        public bool AllAndFutureUnitAccess { get; set; }

        [Name("Access to Units")]
        public string AccessToUnits { get; set; }

        public void SetProperties(bool canAccessAllUnits,
            IEnumerable<string> accessToUnits)
        {
            AllAndFutureUnitAccess = canAccessAllUnits;
            AccessToUnits = string.Join("|", accessToUnits);
        }
    }
}
