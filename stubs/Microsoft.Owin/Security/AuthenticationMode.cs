// Stand-in for Microsoft.Owin (package not served): whether an authentication middleware signs the
// request in by itself (Active) or only when asked (Passive).
namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active = 0,
        Passive = 1,
    }
}
