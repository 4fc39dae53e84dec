/*
 * A common contract for exporters: StartNewDocument sets the columns, WriteRecord adds one row of
 * values in column order, and Save produces the result.
 */
using System;
using System.IO;

namespace Silhouette.Common.Export
{
	public interface IDataExportDocument : IDisposable
	{
		string ContentType { get; }

		string Filename { get; }

		void Save(Stream output);

		void StartNewDocument(string filename, string title, params ColumnDetails[] columns);

		void WriteRecord(params object[] data);
	}
}
