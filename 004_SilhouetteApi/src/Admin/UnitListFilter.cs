/*
 * Chooses which units a unit listing returns.
 */
namespace Silhouette.Api.Admin;

public enum UnitListFilter
{
    /// <summary>
    /// Values start at 1, so a default zero value matches neither member.
    /// </summary>
    All = 1,
    ClinicallyVisible = 2
}
