/*
 * Names four anatomy levels, declared in order from Group to Region.
 */
namespace Silhouette.DataAccess.Export.ViewModels.AnamicalSites
{
    public enum AnatomyLevel
    {
        Group,
        GrossDivision,
        Handedness,
        Region
    }
}
