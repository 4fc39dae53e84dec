/*
 * Sends client notifications based on the image captures before and after a change.
 */
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;

namespace Silhouette.Api.Assessment;

public interface IAssessmentImageChangeClientNotifier
{
    void SendNotifications(
        IReadOnlyList<ImageCapture> originalImages,
        IReadOnlyList<ImageCapture> modifiedImages) ;
}
