/*
 * Exposes a scan data record repository as its only member.
 */
namespace Silhouette.DataAccess.Framework
{
    public interface IImageAccess
    {
        IScanDataRecordRepository ScanDataRecord { get; }
    }
}
