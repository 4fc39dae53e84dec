/*
 * Compile-time constants give the assembly's display, assembly and file versions plus build
 * metadata. They are visible only inside this assembly.
 */
namespace System
{
    /// <summary>
    /// Declared in namespace System, so code in this assembly reaches it without a using directive.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyMetadata_DisplayVersion = "5.3 (build 13)";
        internal const string AssemblyVersion = "5.3.13.0";
        internal const string AssemblyFileVersion = "5.3.13.0";
        internal const string AssemblyMetadata_builddate = "2024-05-14 02:27";
        internal const string AssemblyMetadata_gitchangeset = "6fc05b8c78a3c10ce6308e94bb6b7fa1cf63a327";
    }
}
