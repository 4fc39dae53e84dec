// DFU.cs names this namespace in a using directive but calls none of its types, so it holds none.
namespace Silhouette.Processing.BoundaryDetection.CNN
{
}
