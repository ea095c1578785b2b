/*
 * Composes product and system image URLs from a configured base path by appending fixed subfolders
 * and a file name. When no name is given, it falls back to a placeholder image under the site
 * root. The base is read once and kept in a static field shared by all requests, while the
 * placeholder URL is rebuilt from the current request on every call.
 */
using System.Web.Mvc;
using System.Configuration;

namespace NorvoDor.B2B.Web.SysUtils
{
    /// <summary>
    /// 图片相关路径的实现
    /// </summary>
    public class ImageAppPath
    {
        /// <summary>
        /// Caches the VisitImagePath setting; it stays empty until a read returns a non-empty
        /// value.
        /// </summary>
        static string _GetVisitImgUrl = string.Empty;
        /// <summary>
        /// 获取图片主路径地址
        /// </summary>
        public static string GetVisitImgUrl
        {
            get
            {
                // An empty or absent setting is looked up again on each access, because only a
                // non-empty value stops the lookup.
                if (string.IsNullOrEmpty(_GetVisitImgUrl))
                {
                    _GetVisitImgUrl = ConfigurationManager.AppSettings.Get("VisitImagePath");
                }
                return _GetVisitImgUrl;
            }
        }

        /// <summary>
        /// 获取大图路径
        /// </summary>
        public static string GoodsBigImgUrl
        {
            get
            {
                // The setting must end with a slash, since only "big/" is appended; for example
                // "/img/" gives "/img/big/" and then "/img/big/a.jpg".
                return GetVisitImgUrl + "big/";
            }
        }

        /// <summary>
        /// 获取图片小路径
        /// </summary>
        public static string GoodsSmallImgUrl
        {
            get
            {
                return GetVisitImgUrl + "small/";
            }
        }

        /// <summary>
        /// 获取系统配置图片路径
        /// </summary>
        public static string SysConfigImgUrl
        {
            get
            {
                return GetVisitImgUrl + "b2b/";
            }
        }

        /// <summary>
        /// 获取图片大图地址
        /// </summary>
        /// <returns></returns>
        public static string GetGoodsBigImgUrl(string imgname)
        {
            // A null or empty name gets the placeholder image rather than a bare folder URL;
            // GetGoodsSmallImgUrl follows the same rule.
            if (string.IsNullOrEmpty(imgname))
                return GoodsImgUrl_Default;
            else
                return GoodsBigImgUrl + imgname;
        }

        /// <summary>
        ///  图片小图地址
        /// </summary>
        /// <param name="imgname"></param>
        /// <returns></returns>
        public static string GetGoodsSmallImgUrl(string imgname)
        {
            if (string.IsNullOrEmpty(imgname))
                return GoodsImgUrl_Default;
            else
                return GoodsSmallImgUrl + imgname;
        }

        /// <summary>
        /// 图片显示默认地址
        /// </summary>
        public static string GoodsImgUrl_Default
        {
            get
            {
                // Built from the current request on every call, so it fails outside a request
                // context.
                return AppB2BSettings.SystemUrlPath + "/ViewStatic/images/noimages.png";
            }
        }
    }
}
