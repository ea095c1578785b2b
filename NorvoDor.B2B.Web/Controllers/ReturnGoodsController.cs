/*
 * Serves the return-order pages and their JSON endpoints for listing, editing, saving and
 * deleting, each of which delegates to the shared ReturnGoodsBusiness instance. The page actions
 * render their first view with fixed paging info. The paged JSON actions then fill later pages
 * through business calls that report paging back through a ref object. Every JSON action except
 * SaveReturnOrder first checks for a lost session and returns early with the object that check
 * filled.
 */
using System;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.B2B.Web.Business;
using NorvoDor.B2B.Web.ActionFilters;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Controllers
{
    [UserAuthorize]
    public class ReturnGoodsController : BaseController
    {
        #region 退货单
        /// <summary>
        /// Rows per page for the return-order list. The can-return list uses its own size of 6.
        /// </summary>
        private const int OrderListPagerSize = 15;

        public ActionResult OrderList()
        {
            ReturnGoodsBusiness business = ReturnGoodsBusiness.GetInstance();
            IHashObject dataObj = business.GetUserReturnInfo();
            // Unwraps the "infodata" entry as the view model, or an empty object when that entry
            // is missing.
            dataObj = dataObj.GetValue<IHashObject>("infodata", new HashObject());
            IHashObject pageObj = new HashObject();
            // The first render always reports one page and page one. Real paging values come from
            // ReturnOrderList_GetPageData.
            pageObj.Add("allpage", 1);
            pageObj.Add("curpage", 1);
            ViewBag.PageInfo = pageObj;
            ViewData.Model = dataObj;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ReturnOrderList_GetPageData()
        {
            var returnobj = AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref returnobj))
            {
                return Json(returnobj);
            }
            var pageParams = HashPageParams();
            IHashObject pageInfo = new HashObject();
            ReturnGoodsBusiness business = ReturnGoodsBusiness.GetInstance();
            // GetOrderListPagerData fills pageInfo through ref. That object is sent back under
            // "page", next to the rows under "list".
            var lst = business.GetOrderListPagerData(pageParams, OrderListPagerSize, ref pageInfo);
            returnobj.Add("list", lst);
            returnobj.Add("page", pageInfo);

            return Json(returnobj, "text/html",JsonRequestBehavior.AllowGet);
        }



        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ReturnOrderCanReturnGoods_GetPageData()
        {
            var returnobj = AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref returnobj))
            {
                return Json(returnobj);
            }
            var pageParams = HashPageParams();
            IHashObject pageInfo = new HashObject();
            ReturnGoodsBusiness business = ReturnGoodsBusiness.GetInstance();
            var lst = business.GetCanReturnListPagerData(pageParams, 6, ref pageInfo);
            returnobj.Add("list", lst);
            returnobj.Add("page", pageInfo);

            return Json(returnobj, "text/html", JsonRequestBehavior.AllowGet);
        }


        public ActionResult OrderEdit(string id)
        {
            IHashObject pageObj = new HashObject();
            pageObj.Add("allpage", 1);
            pageObj.Add("curpage", 1);
            ViewBag.PageInfo = pageObj;
            // With no id, the view renders with no model. Otherwise a failed lookup throws with
            // the business layer's returnmessage, and the "data" entry becomes the model.
            if (!string.IsNullOrEmpty(id))
            {
                ReturnGoodsBusiness business = ReturnGoodsBusiness.GetInstance();
                var data = business.GetReturnOrderInfo(id);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(data))
                {
                    throw new Exception(data.GetValue<string>("returnmessage"));
                }
                ViewData.Model = data.GetValue<IHashObject>("data");
            }
            return View();
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult SaveReturnOrder()
        {
            // All posted parameters go to SaveReturnOrder unchanged, and its result object is
            // returned as the JSON reply.
            var pageParams = HashPageParams();
            ReturnGoodsBusiness business = ReturnGoodsBusiness.GetInstance();
            var returnobj = business.SaveReturnOrder(pageParams);
            return Json(returnobj);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult ReturnGoods_Del()
        {
            var returnobj = AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref returnobj))
            {
                return Json(returnobj);
            }
            IHashObject objParam = HashPageParams();
            ReturnGoodsBusiness business = ReturnGoodsBusiness.GetInstance();
            // Only the posted "orderid" value is used, and the business layer's result replaces
            // the object built above.
            returnobj = business.ReturnGoods_Del(objParam.GetValue<string>("orderid"));
            return Json(returnobj, "text/html", JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
