/*
 * Holds the assembly's version, file version, display version and build metadata as internal
 * constant strings; being const, each value is fixed into the code that uses it when compiled.
 */
namespace System
{
    /// <summary>
    /// Internal wrapper for assembly version and metadata
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyMetadata_DisplayVersion = "10.2 (build 112)";
        internal const string AssemblyVersion = "10.2.112.0";
        internal const string AssemblyFileVersion = "10.2.112.0";
        internal const string AssemblyMetadata_builddate = "2024-05-14 02:29";
        internal const string AssemblyMetadata_gitchangeset = "7f3fe1c6bd4bc3d704bc5f241830feaee969f477";
    }
}
