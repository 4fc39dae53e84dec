using System;
using System.IO;

namespace Silhouette.Reports
{
    /// <summary>
    /// A report that writes itself to a stream and returns when it was generated.
    /// </summary>
    public interface IReport
    {
        /// <summary>
        ///     Generates a report to the output stream specified.
        /// </summary>
        /// <param name="output">
        ///     Stream to output generated report to.
        /// </param>
        /// <returns>The timestamp the report was generated at.</returns>
        DateTime Generate(Stream output);
    }
}
