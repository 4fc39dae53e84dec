/*
 * Feeds the assembly and file version attributes from constants in one class, keeping build
 * metadata together; attribute arguments must be compile-time constants.
 */
using System.Reflection;

[assembly: AssemblyVersion(System.AssemblyVersionInformation.AssemblyVersion)]
[assembly: AssemblyFileVersion(System.AssemblyVersionInformation.AssemblyFileVersion)]

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyMetadata_builddate = "2025-01-20 04:27";
        internal const string AssemblyMetadata_DisplayVersion = "18.4 (build 36)";
        internal const string AssemblyMetadata_gitchangeset = "b23b71ce64142a79387f9c1bdd6b087ee55a60ca";
        /// <summary>
        /// Matches the assembly version string below.
        /// </summary>
        internal const string AssemblyFileVersion = "18.4.36.0";
        internal const string AssemblyVersion = "18.4.36.0";
    }
}
