/*
 * Serves shared storefront data: goods types, SKUs, the logged-in user, and the site images and
 * settings shown in the header, footer and login page. Most public methods open a DbHelper in a
 * using block, hand it to the CommentData singleton and return that call's result, so the helper
 * is disposed before the caller sees the data. GetHeadAndFooterData and GetLoginConfig merge
 * several CommentData results into one return object. Along the way they turn stored image file
 * names into full URLs by prefixing ImageAppPath.SysConfigImgUrl. The one instance is reached
 * through GetInstance.
 */
using System.Web;
using Carpa.Web;
using Carpa.Web.Script;
using NorvoDor.Utils;

using NorvoDor.B2B.DAL.Base;
using NorvoDor.B2B.DAL.GoodsBase;


using NorvoDor.B2B.Web.SysUtils;

namespace NorvoDor.B2B.Web.Business
{
    public class CommentBusiness
    {
        /// <summary>
        /// Created on the first GetInstance call and reused by every later call; the class keeps no
        /// other state.
        /// </summary>
        private static CommentBusiness business = null;

        public static CommentBusiness GetInstance()
        {
            if (business == null) business = new CommentBusiness();
            return business;
        }

        /// <summary>
        /// When the caller passes its own DbHelper, the query runs on it and the helper is left
        /// open for the caller to dispose. When it is null, a helper is created here and disposed
        /// as soon as the query returns.
        /// </summary>
        public IHashObject GetGoodsType(DbHelper _db=null)
        {
            IHashObject rel;

            if (_db == null)
            {
                using (DbHelper db = AppUtils.CreateDbHelper(""))
                {
                    rel = CommentData.GetInstance().GetGoodsType(db);
                }
            }
            else
            {
                rel = CommentData.GetInstance().GetGoodsType(_db);
            }            
            return rel;
        }

        /// <summary>
        /// Unlike the other methods, this opens no DbHelper here and returns CommentData's wrapper
        /// as is.
        /// </summary>
        public IHashObject GetLoginUserInfo()
        {
            return CommentData.GetInstance().GetLoginUserInfo();
        }

        public IHashObject GetGoodsSku(IHashObject Params)
        {
            IHashObject rel;

            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                rel = CommentData.GetInstance().GetGoodsSku(Params, db);
            }

            return rel;
        }

        public IHashObject AddAllSKU(IHashObject Params)
        {
            IHashObject rel;

            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                rel = CommentData.GetInstance().AddAllSKU(Params,db);
            }

            return rel;
        }

        /// <summary>
        /// Builds the header and footer model under four keys: objuser, carcount, objconfigimg and
        /// objconfigdata. Each CommentData call returns a wrapper, and its payload is read from
        /// "objdata".
        /// </summary>
        public IHashObject GetHeadAndFooterData()
        {
            IHashObject rel = AppUtils.ReturnObject.GetReturnObject("", null);
            IHashObject item = null;

            IHashObject objuser = null;
            int carcount = 0;
            IHashObject objconfigimg = null;
            IHashObject objconfigdata = null;

            item = CommentData.GetInstance().GetLoginUserInfo();            
            objuser = item.GetValue<IHashObject>("objdata", null);

            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                GoodsData inst= GoodsData.GetInstance();
                // The cart is read for the current AppUtils.UserInfo.UserID on the same helper as
                // the config reads that follow.
                IHashObjectList carlist=inst.GetCartInfo(AppUtils.UserInfo.UserID,db);
                if (carlist != null && carlist.Count > 0)
                {
                    foreach (IHashObject objitem in carlist)
                    {
                        // carcount is the sum of qty across cart rows, not the row count: rows
                        // with qty 2 and 3 give 5, and a null or empty cart gives 0.
                        carcount = carcount + objitem.GetValue<int>("qty", 0);
                    }
                }

                item= CommentData.GetInstance().GetConfigSysImg(db);
                objconfigimg = item.GetValue<IHashObject>("objdata", null);
                // Only non-empty names are prefixed, so a missing logo stays empty instead of
                // becoming the bare base URL. For example, logo "a.png" becomes SysConfigImgUrl +
                // "a.png".
                if (!string.IsNullOrEmpty(objconfigimg.GetValue<string>("logo", "")))
                {
                    objconfigimg["logo"] = ImageAppPath.SysConfigImgUrl + objconfigimg.GetValue<string>("logo", "");
                }
                if (!string.IsNullOrEmpty(objconfigimg.GetValue<string>("wxno", "")))
                {
                    objconfigimg["wxno"] = ImageAppPath.SysConfigImgUrl + objconfigimg.GetValue<string>("wxno", "");
                }

                item = CommentData.GetInstance().GetConfigData(db);
                objconfigdata = item.GetValue<IHashObject>("objdata", null);
            }

            rel["objuser"] = objuser;
            rel["carcount"] = carcount;
            rel["objconfigimg"] = objconfigimg;
            rel["objconfigdata"] = objconfigdata;

            return rel;
        }


        /// <summary>
        /// Runs the same image and settings reads as GetHeadAndFooterData, without the user or
        /// cart. It also prefixes the login-page logo and banner images by the same non-empty rule.
        /// </summary>
        public IHashObject GetLoginConfig()
        {
            IHashObject rel = AppUtils.ReturnObject.GetReturnObject("", null);
            IHashObject item = null;

            IHashObject objconfigimg = null;
            IHashObject objconfigdata = null;


            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                item = CommentData.GetInstance().GetConfigSysImg(db);
                objconfigimg = item.GetValue<IHashObject>("objdata", null);
                if (!string.IsNullOrEmpty(objconfigimg.GetValue<string>("logo", "")))
                {
                    objconfigimg["logo"] = ImageAppPath.SysConfigImgUrl + objconfigimg.GetValue<string>("logo", "");
                }
                if (!string.IsNullOrEmpty(objconfigimg.GetValue<string>("wxno", "")))
                {
                    objconfigimg["wxno"] = ImageAppPath.SysConfigImgUrl + objconfigimg.GetValue<string>("wxno", "");
                }

                if (!string.IsNullOrEmpty(objconfigimg.GetValue<string>("logon_logo", "")))
                {
                    objconfigimg["logon_logo"] = ImageAppPath.SysConfigImgUrl + objconfigimg.GetValue<string>("logon_logo", "");
                }

                if (!string.IsNullOrEmpty(objconfigimg.GetValue<string>("logon_banner", "")))
                {
                    objconfigimg["logon_banner"] = ImageAppPath.SysConfigImgUrl + objconfigimg.GetValue<string>("logon_banner", "");
                }

                item = CommentData.GetInstance().GetConfigData(db);
                objconfigdata = item.GetValue<IHashObject>("objdata", null);
            }

            rel["objconfigimg"] = objconfigimg;
            rel["objconfigdata"] = objconfigdata;           

            return rel;
        }


        /// <summary>
        /// Returns CommentData's SKU name result unchanged, on a helper disposed after the call.
        /// </summary>
        public IHashObject GetGoodsSkuName()
        {
            IHashObject rel;

            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                rel=CommentData.GetInstance().GetGoodsSkuName(db);

            }

            return rel;
        }
    }   
}
