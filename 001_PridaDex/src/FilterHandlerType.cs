namespace PridaDex
{
    /// <summary>
    /// Who handles an exception matched by a filter.
    /// </summary>
    public enum FilterHandlerType
    {
        fhtNone,
        fhtRTL,
        fhtNorteRen,
    }
}
