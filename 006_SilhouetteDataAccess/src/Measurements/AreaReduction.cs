/*
 * Holds an optional area reduction and days since baseline, tagged with a type.
 */
namespace Silhouette.DataAccess.Measurements
{
    public class AreaReduction
    {
        public double? Reduction { get; set; }
        public int? DaysSinceBaseline { get; set; }
        public AreaReductionType Type { get; set; }

        /// <summary>
        /// Only the type is required here; Reduction and DaysSinceBaseline stay null until
        /// assigned.
        /// </summary>
        public AreaReduction(AreaReductionType type)
        {
            Type = type;
        }
    }

}
