/*
 * Defines the column data types for exports and a disposable export document contract. An
 * implementation takes a filename, title and columns, accepts records as object arrays and saves
 * to a stream. Text and String share one value.
 */
namespace Silhouette.Common.Export
{
    using System;
    using System.IO;

    public enum ColumnDataType
    {
        Text,
        Date,
        DateTime,
        Number,
        Percentage,
        Guid,

        /// <summary>Same as <see cref="Text"/>.</summary>
        String = Text,
    }

    public interface IDataExportDocument : IDisposable
    {
        string ContentType { get; }
        string Filename { get; }
        void StartNewDocument(string filename, string title, params ColumnDetails[] columns);
        void WriteRecord(params object[] data);
        void Save(Stream output);
    }
}
