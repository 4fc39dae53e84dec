/*
 * Holds the build's display version, assembly and file versions, build time and source changeset
 * as string constants.
 */
namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyMetadata_DisplayVersion = "15.1 (build 47)";
        internal const string AssemblyVersion = "15.1.47.0";
        internal const string AssemblyFileVersion = "15.1.47.0";
        internal const string AssemblyMetadata_builddate = "2025-03-12 02:47";
        internal const string AssemblyMetadata_gitchangeset = "684f40ce44eb82a771488a252e4b8cc10deaa664";
    }
}
