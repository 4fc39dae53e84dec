// Stand-in for Microsoft.Owin (package not served): the values of a url-encoded request body.
namespace Microsoft.Owin
{
    public interface IFormCollection : IReadableStringCollection
    {
    }
}
