using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Scanner.Star1Cable
{
    public interface ICableSdrConverter
    {
        /// <summary>
        /// Converts one set of SDR data from the cable into an SDR.
        /// </summary>
        SDR Convert(CableSdrData sdrData);
    }
}
