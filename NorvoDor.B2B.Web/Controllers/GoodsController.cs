/*
 * Serves goods browsing pages, fast ordering, the goods detail page and cart edits. The two list
 * pages read filters from the request and echo them into ViewData. They then ask GoodsListBusiness
 * for the first page of 20 and build PageInfo with curpage 1. The matching _LoadPageData endpoints
 * fetch later pages from the posted parameters. The cart endpoints check the required ids and then
 * hand off to GoodsListBusiness or GoodsBusiness. Their replies carry "returndata" and
 * "returnmessage", with -1 marking bad parameters.
 */
using System;
using System.Web;
using System.Web.Mvc;
using NorvoDor.B2B.Web.Business;
using Carpa.Web.Script;
using NorvoDor.B2B.Web.ActionFilters;

namespace NorvoDor.B2B.Web.Controllers
{
    [UserAuthorize]
    public class GoodsController : BaseController
    {
        // GET: /Goods/
        [UserAuthorize]
        public ActionResult GoodsList()
        {
            
            // The search text arrives under the request key "search", not "searchtext".
            String typestt = Request.Params["typestt"];
            String typeid = Request.Params["typeid"];
            String searchtext = Request.Params["search"];
            String sortname = Request.Params["sortname"];
            String sortorder = Request.Params["sortorder"];


            // ViewData gets the values exactly as received, before the search text is decoded, so
            // the view can rebuild its links from them.
            ViewData["typestt"] = typestt;
            ViewData["typeid"] = typeid;
            ViewData["searchtext"] = searchtext;
            ViewData["sortname"] = sortname;
            ViewData["sortorder"] = sortorder;

            if (!string.IsNullOrEmpty(searchtext))
            {
                // Only the copy sent to the business layer is URL-decoded.
                searchtext = HttpUtility.UrlDecode(searchtext);
            }
            IHashObject pageParams = new HashObject();
            pageParams.Add("typestt", typestt);
            pageParams.Add("typeid", typeid);
            pageParams.Add("searchtext", searchtext);
            pageParams.Add("sortname", sortname);
            pageParams.Add("sortorder", sortorder);
            // The third argument is false for this first render, while the AJAX loaders pass true.
            IHashObject retData = GoodsListBusiness.GetInstance().GetGoodsListPagerData(pageParams, GoodsListPagerSize, false);
            //PageInfo分页组件信息
            IHashObject PageInfo = new HashObject();
            // When the business result has no "allpage", the pager shows a single page.
            PageInfo.Add("allpage", retData.GetValue<int>("allpage", 1));
            PageInfo.Add("curpage", 1);
            ViewBag.PageInfo = PageInfo;
            ViewData.Model = retData;
            return View();
        }

        /// <summary>
        /// Follows the same steps as GoodsList but calls the fast-order pager. It has no
        /// method-level UserAuthorize, but the class-level attribute still applies.
        /// </summary>
        public ActionResult FastOrderGoodsList()
        {

            String typestt = Request.Params["typestt"];
            String typeid = Request.Params["typeid"];
            String searchtext = Request.Params["search"];
            String sortname = Request.Params["sortname"];
            String sortorder = Request.Params["sortorder"];


            ViewData["typestt"] = typestt;
            ViewData["typeid"] = typeid;
            ViewData["searchtext"] = searchtext;
            ViewData["sortname"] = sortname;
            ViewData["sortorder"] = sortorder;

            if (!string.IsNullOrEmpty(searchtext))
            {
                searchtext = HttpUtility.UrlDecode(searchtext);
            }
            IHashObject pageParams = new HashObject();
            pageParams.Add("typestt", typestt);
            pageParams.Add("typeid", typeid);
            pageParams.Add("searchtext", searchtext);
            pageParams.Add("sortname", sortname);
            pageParams.Add("sortorder", sortorder);
            IHashObject retData = GoodsListBusiness.GetInstance().GetFastOrderGoodsListPagerData(pageParams, GoodsListPagerSize, false);
            //PageInfo分页组件信息
            IHashObject PageInfo = new HashObject();
            PageInfo.Add("allpage", retData.GetValue<int>("allpage", 1));
            PageInfo.Add("curpage", 1);
            ViewBag.PageInfo = PageInfo;
            ViewData.Model = retData;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult FastOrderGoodsList_LoadPageData()
        {
            IHashObject retInfo = Utils.AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            IHashObject pageparams = HashPageParams();
            retInfo = GoodsListBusiness.GetInstance().GetFastOrderGoodsListPagerData(pageparams, GoodsListPagerSize, true);
            // The reply is sent with a text/html content type and allows GET.
            return Json(retInfo, "text/html", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// This page size is shared by both list pages and both page loaders, so changing it
        /// changes all four together.
        /// </summary>
        private const int GoodsListPagerSize = 20;

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GoodsList_LoadPageData()
        {
            IHashObject retInfo = Utils.AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            IHashObject pageparams = HashPageParams();
            retInfo = GoodsListBusiness.GetInstance().GetGoodsListPagerData(pageparams, GoodsListPagerSize, true);
            return Json(retInfo, "text/html", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GoodsList_Car_AddGoods()
        {
            // This endpoint builds its own reply, with returndata 0 and an empty message, instead
            // of the standard return object.
            IHashObject retInfo = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            String goodsid = Request.Params["goodsid"];
            String colorid = Request.Params["colorid"];
            String sizeid = Request.Params["sizeid"];
            String qty = Request.Params["qty"];
            // All four values are required, and qty is passed on as a string without parsing.
            if (string.IsNullOrEmpty(goodsid) || string.IsNullOrEmpty(colorid) || string.IsNullOrEmpty(sizeid) || string.IsNullOrEmpty(qty))
            {
                retInfo["returndata"] = -1;
                retInfo["returnmessage"] = "参数错误！";
                return Json(retInfo);
            }
            IHashObject Params = new HashObject();
            Params["goodsid"] = goodsid;
            Params["colorid"] = colorid;
            Params["sizeid"] = sizeid;
            Params["qty"] = qty;
            retInfo = GoodsListBusiness.GetInstance().BatchAddCart(Params);
            return Json(retInfo);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GoodsList_Car_DelGoods()
        {
            IHashObject retInfo = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            if (IsLostSessionForJsonResult(ref retInfo))
            {
                return Json(retInfo);
            }
            String goodsid = Request.Params["goodsid"];
            String colorid = Request.Params["colorid"];
            String sizeid = Request.Params["sizeid"];
            String carid = Request.Params["carid"];
            // carid is not required, so it may be null. It is stored under the key "cartid".
            if (string.IsNullOrEmpty(goodsid) || string.IsNullOrEmpty(colorid) || string.IsNullOrEmpty(sizeid))
            {
                retInfo["returndata"] = -1;
                retInfo["returnmessage"] = "参数错误！";
                return Json(retInfo);
            }
            IHashObject Params = new HashObject();
            Params["goodsid"] = goodsid;
            Params["colorid"] = colorid;
            Params["sizeid"] = sizeid;
            Params["cartid"] = carid;
            // Unlike the add action, this one goes to GoodsBusiness rather than GoodsListBusiness.
            retInfo = GoodsBusiness.GetInstance().DelCartByID(Params);
            return Json(retInfo);
        }

        // GET: /Goods/GoodsDetails/5
        public ActionResult GoodsDetails(String id)
        {
            // An empty id redirects to the home page by a path relative to the current URL.
            if (string.IsNullOrEmpty(id))
            {
                return Redirect("../Home/Index");
            }
            GoodsBusiness goodsbusiness = GoodsBusiness.GetInstance();
            IHashObject ret = goodsbusiness.GetGoodsDetail(id);
            // A failed status becomes an exception carrying returnmessage, so the request
            // pipeline's error handling takes over instead of the view.
            if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(ret))
                throw new Exception(ret.GetValue<string>("returnmessage"));
            ViewData.Model = ret;
            return View();
        }
        /// <summary>
        /// The child action's output is cached for 3000 seconds, so changes to the hotline settings
        /// appear only after the cache expires.
        /// </summary>
        [OutputCache(Duration = 3000)]
        [ChildActionOnly]
        public ActionResult GoodsDetailsConser()
        {
            SharedBusiness business = SharedBusiness.GetInstance();
            IHashObject dicConfig = business.GetConfigData();
            // Missing settings render as empty strings.
            ViewBag.QQ = dicConfig.GetValue<string>("b2bhotqq", "");
            ViewBag.Tel = dicConfig.GetValue<string>("b2bhottel", "");
            return PartialView();
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult BatchAddCart()
        {
            // There is no session check here; all posted parameters go straight to GoodsBusiness.
            IHashObject dicPageParams = HashPageParams();
            GoodsBusiness goodsbusiness = GoodsBusiness.GetInstance();
            IHashObject retInfoParent = goodsbusiness.BatchAddCart(dicPageParams);
            return Json(retInfoParent);
        }
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult BatchUpdateCartByGoods()
        {
            IHashObject dicPageParams = HashPageParams();
            GoodsBusiness goodsbusiness = GoodsBusiness.GetInstance();
            IHashObject retInfoParent = goodsbusiness.BatchUpdateCartByGoods(dicPageParams);
            return Json(retInfoParent);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult BatchUpdateCart()
        {
            IHashObject dicPageParams = HashPageParams();
            GoodsBusiness goodsbusiness = GoodsBusiness.GetInstance();
            IHashObject retInfoParent = goodsbusiness.BatchUpdateCart(dicPageParams);
            return Json(retInfoParent);
        }

        /// <summary>
        /// The id is only passed to the view as GoodsID; the cart is fetched without it.
        /// </summary>
        [UserAuthorize]
        public ActionResult ShopCart(String id)
        {
            GoodsBusiness goodsbusiness = GoodsBusiness.GetInstance();
            ViewData.Model = goodsbusiness.GetCartInfo();
            ViewBag.GoodsID = id;
            return View();
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult DelCartByID()
        {
            IHashObject dicPageParams = HashPageParams();
            GoodsBusiness goodsbusiness = GoodsBusiness.GetInstance();
            IHashObject retInfoParent = goodsbusiness.DelCartByID(dicPageParams);
            return Json(retInfoParent);
        }
    }
}
