namespace Silhouette.Scanner.Star1Cable
{
    public enum Star1SerialState
    {
        /// <summary>
        /// First member, so an unset serial state reads as NotConnected.
        /// </summary>
        NotConnected,
        Connected,
        Error
    }
}
