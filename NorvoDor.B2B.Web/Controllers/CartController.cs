/*
 * Provides JSON endpoints for the shopping cart, all reached by POST with an antiforgery token,
 * for users who pass UserAuthorize. The list, count and add actions first call
 * IsLostSessionForJsonResult, which can turn retInfo into a lost-session reply that is returned at
 * once. The delete and batch-add actions skip that check and forward every request parameter from
 * HashPageParams to CartBusiness.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.Web.ActionFilters;
using NorvoDor.B2B.Web.Business;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.SysUtils;
using System;
using System.Web;
using System.Web.Mvc;

namespace NorvoDor.B2B.Web.Controllers
{
    [UserAuthorize]
    public class CartController : BaseController
    {
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetCartList()
        {
            // On success the standard return object is kept, and the cart rows are added to it
            // under "data".
            IHashObject retInfo = AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            IHashObjectList lstCart = CartBusiness.GetInstance().GetCartList();

            retInfo.Add("data", lstCart);
            return Json(retInfo);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetCartCount()
        {
            // retInfo starts as the standard return object, which the helper fills on a lost session.
            IHashObject retInfo = AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            // The whole reply is replaced by the business result, so a successful response has
            // whatever shape GetCartCount returns.
            retInfo = CartBusiness.GetInstance().GetCartCount();
            return Json(retInfo);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult AddAllSKU()
        {
            IHashObject retInfo = AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            String goodsid = Request.Params["goodsid"];
            String count = Request.Params["count"];

            // Both values are required, and an empty string counts as missing. They go on as
            // strings with no numeric check.
            if (string.IsNullOrEmpty(goodsid) || string.IsNullOrEmpty(count))
            {
                return Json(AppUtils.ReturnObject.GetReturnObject("参数错误"));
            }
            IHashObject dicparams = new HashObject();
            dicparams.Add("goodsid", goodsid);
            dicparams.Add("count", count);
            retInfo = CartBusiness.GetInstance().AddAllSKU(dicparams);
            // The stored picture name is rewritten as a small-image URL. A missing name is passed
            // to the helper as an empty string.
            retInfo["picname"] = ImageAppPath.GetGoodsSmallImgUrl(retInfo.GetValue<string>("picname", ""));
            return Json(retInfo);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult DelCartByID()
        {
            // There is no session check here; all request parameters go straight to the business
            // call.
            IHashObject dicPageParams = HashPageParams();
            CartBusiness business = CartBusiness.GetInstance();
            IHashObject retInfoParent = business.DelCartByID(dicPageParams);
            return Json(retInfoParent);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DelCartByGoodsID()
        {
            IHashObject dicPageParams = HashPageParams();
            CartBusiness business = CartBusiness.GetInstance();
            IHashObject retInfoParent = business.DelCartByGoodsID(dicPageParams);
            return Json(retInfoParent);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult BatchAddCart()
        {
            IHashObject dicPageParams = HashPageParams();
            CartBusiness business = CartBusiness.GetInstance();
            IHashObject retInfoParent = business.BatchAddCart(dicPageParams);
            return Json(retInfoParent);
        }
    }
}
