/*
 * Reads and writes browser cookies through the current HttpContext, so it can only be used while a
 * request is being handled.
 */
using System;
using System.Web;

namespace NorvoDor.B2B.Web.SysUtils
{
    /// <summary>
    /// Cookie操作
    /// </summary>
    public class CookieUtils
    {
        /// <summary>
        /// This is a default for callers to pass; SaveCookieClient always uses the expiresDay it is
        /// given.
        /// </summary>
        public const int DefaultExpiresDay = 30;

        public static void SaveCookieClient(string key, string value, int expiresDay)
        {
            HttpResponse res = HttpContext.Current.Response;
            // Indexing the response cookie collection by key adds the cookie if it is missing. The
            // expiry is counted from the server's local time.
            res.Cookies[key].Value = value;
            res.Cookies[key].Expires = DateTime.Now.AddDays(expiresDay);
        }

        public static string GetCookieClient(string key)
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpCookie httpCookie = req.Cookies[key];
            string value = string.Empty;
            if (httpCookie != null && !string.IsNullOrEmpty(httpCookie.Value))
                value = HttpContext.Current.Server.HtmlEncode(httpCookie.Value);
            return value;
        }

        public static string GetCookieService(string key)
        {

            return "";
        }
    }
}
