/*
 * Builds the site's base URL, its physical upload folder and the configured version string. The
 * image helpers in this namespace prefix their URLs and upload folders with these values.
 */
using System;
using System.Web;
using System.Configuration;

namespace NorvoDor.B2B.Web.SysUtils
{
    public class AppB2BSettings
    {
        /// <summary>
        /// 本地访问网站主路径
        /// </summary>
        public static string SystemUrlPath
        {
            get
            {
                // A root application reports "/", which becomes empty so that no double slash
                // appears. A virtual directory such as "/b2b" is kept as it is.
                var temppath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
                return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + temppath;
            }
        }


        /// <summary>
        /// 本地硬盘网站主路径
        /// </summary>
        public static string SystemUrlPath_Physical
        {
            get
            {
                // No trailing separator is added, so callers append their own before the
                // subfolder.
                return System.AppDomain.CurrentDomain.BaseDirectory + "UpLoadImg";
            }
        }

        /// <summary>
        /// 初刷版本号
        /// </summary>
        public static string AppVersion
        {
            get
            {
                try
                {
                    // A missing key gives null from the indexer rather than throwing. "1.0" is
                    // returned only when reading the configuration itself fails.
                    return ConfigurationManager.AppSettings["AppVersion"];
                }
                catch
                {
                    return "1.0";
                }
            }
        }
    }
}
