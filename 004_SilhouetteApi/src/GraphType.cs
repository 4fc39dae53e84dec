/*
 * Names graph measures with fixed numeric codes; no member uses 4.
 */
namespace Silhouette.Api;

public enum GraphType
{
    Area = 0,
    MeanDepth = 1,
    MaxDepth = 2,
    Volume = 3,
    Perimeter = 5,
}
