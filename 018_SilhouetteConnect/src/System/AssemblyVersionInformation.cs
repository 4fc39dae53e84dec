namespace System;

/// <summary>Automatically generated version and file version information.</summary>
internal static class AssemblyVersionInformation
{
    /// <summary>AssemblyMetadata_DisplayVersion</summary>
    internal const string AssemblyMetadata_DisplayVersion = "4.20 (build 28)";

    /// <summary>AssemblyVersion</summary>
    internal const string AssemblyVersion = "4.20.28.0";

    /// <summary>AssemblyFileVersion</summary>
    internal const string AssemblyFileVersion = "4.20.28.0";

    /// <summary>AssemblyMetadata_builddate</summary>
    internal const string AssemblyMetadata_builddate = "2025-04-30 09:57";

    /// <summary>AssemblyMetadata_gitchangeset</summary>
    internal const string AssemblyMetadata_gitchangeset = "bf4c8d1be2069af622033ede0a7134076885ac16";
}
