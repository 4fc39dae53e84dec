namespace Silhouette.Api.StructureFromMotion;

/// <summary>
/// Adds usage information loaded through the repository's additional-properties lookup.
/// </summary>
public class FiducialTypeDetailsDto : FiducialTypeDto
{
    /// <summary>
    /// This fiducial type has been used on a capture.
    /// </summary>
    public bool IsUsed { get; set; }
}
