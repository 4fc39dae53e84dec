namespace Silhouette.Connect
{
	/// <summary>
	/// The version shown on the views; the same as AssemblyVersionInformation's display version.
	/// </summary>
	internal static class AppVersion
	{
		public const string VERSION = "4.20";

		public const string BUILD = "28";
	}
}
