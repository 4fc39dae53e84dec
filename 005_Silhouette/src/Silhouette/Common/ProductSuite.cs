/*
 * Lists the products. The Description attributes give display names with spaces and parentheses
 * that identifiers cannot hold.
 */
using System.ComponentModel;

namespace Silhouette.Common
{
    /// <summary> Represents the different independent products. </summary>
    public enum ProductSuite
    {
        Unknown,
        Silhouette,
        [Description("FastSCAN II")]
        FastSCANII,
        [Description("FastSCAN II (Polhemus)")]
        FastSCANIIPolhemus,
        [Description("Insignia II")]
        InsigniaII
    }    
}
