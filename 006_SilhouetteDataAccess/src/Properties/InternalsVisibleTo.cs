using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Silhouette.DataAccess.Tests")]
