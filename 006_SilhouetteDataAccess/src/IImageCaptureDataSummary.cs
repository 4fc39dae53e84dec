/*
 * Read-only counts of outlines and rulers for one image capture, identified by its id.
 */
using System;

namespace Silhouette.DataAccess
{
    public interface IImageCaptureDataSummary
    {
        int OutlineCount { get; }

        Guid Id { get; }

        int RulerCount { get; }
    }
}
