/*
 * Compile-time string constants holding this assembly's display, assembly and file version strings
 * and its build metadata.
 */
namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyMetadata_DisplayVersion = "10.3 (build 27)";
        internal const string AssemblyVersion = "10.3.27.0";
        internal const string AssemblyFileVersion = "10.3.27.0";
        internal const string AssemblyMetadata_builddate = "2024-05-14 02:29";
        internal const string AssemblyMetadata_gitchangeset = "aa5c5a839e5c9293ee07945cd3ecf0716eddc1bb";

    }
}
