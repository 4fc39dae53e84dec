/*
 * Generates a fresh anti-forgery token pair and returns the cookie token and form token joined by
 * a colon.
 */
using System.Web.Helpers;

namespace Silhouette.Api
{
  public static class AntiForgeryExtensions
  {
    public static string GetTokenValue()
    {
      AntiForgery.GetTokens(null, out string cookieToken, out string formToken);
      return cookieToken + ":" + formToken;
    }
  }
}
