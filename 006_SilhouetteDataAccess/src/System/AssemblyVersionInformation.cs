/*
 * Holds compile-time string constants for the assembly's display version, version numbers, build
 * time and source changeset, visible only inside this assembly.
 */
namespace System {
    internal static class AssemblyVersionInformation {
        internal const string AssemblyMetadata_DisplayVersion = "4.20 (build 28)";
        internal const string AssemblyVersion = "4.20.28.0";
        internal const string AssemblyFileVersion = "4.20.28.0";
        internal const string AssemblyMetadata_builddate = "2025-04-30 09:57";
        internal const string AssemblyMetadata_gitchangeset = "bf4c8d1be2069af622033ede0a7134076885ac16";
    }
}
