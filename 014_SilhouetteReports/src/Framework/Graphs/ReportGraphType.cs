namespace Silhouette.Reports.Framework.Graphs
{
    /// <summary>
    /// Enum used to define the type of a report graph.
    /// </summary>
    public enum ReportGraphType
    {
        /// <summary>
        /// The explicit values let a graph type be stored or passed as a number; keep them fixed.
        /// </summary>
        Area = 0,
        MaxDepth = 1,
        MeanDepth = 2,
        Volume = 3,
        Perimeter = 4,
        AreaReduction = 5
    }
}
