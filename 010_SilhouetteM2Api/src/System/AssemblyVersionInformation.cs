/*
 * Build metadata constants placed in the System namespace. The display version string also feeds
 * the assembly-level AssemblyConfiguration attribute.
 */
using System.Reflection;

[assembly: AssemblyConfiguration(System.AssemblyVersionInformation.AssemblyMetadata_DisplayVersion)]

namespace System
{
	internal static class AssemblyVersionInformation
	{
		internal const string AssemblyMetadata_DisplayVersion = "8.2 (build 42)";
		internal const string AssemblyVersion = "8.2.42.0";
		internal const string AssemblyFileVersion = "8.2.42.0";
		internal const string AssemblyMetadata_builddate = "2025-01-20 02:53";
		internal const string AssemblyMetadata_gitchangeset = "3375975b99933ae8a0f1789857a89ffdbf27f53f";
	}
}
