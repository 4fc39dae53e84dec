// Stand-in for Microsoft.Owin.StaticFiles (package not served): picks a file's Content-Type.
namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }
}
