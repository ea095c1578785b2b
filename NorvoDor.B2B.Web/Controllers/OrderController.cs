/*
 * Serves a signed-in user's order pages: the submit-order page and its goods pickers, the
 * order-success page, order detail and its spreadsheet export, and the "my orders" list with
 * receipt confirmation and deletion. Each action collects request values, mostly through
 * HashPageParams, and passes them to a singleton business object (OrderBusiness,
 * OrderDetailBusiness, MyOrderBusiness or UserCenterBusiness). It then either fills
 * ViewBag/ViewData for a view or returns the business hash as JSON. The POST Index saves its
 * parameters in Session["Params"], which the GET Index reads back, so the GET can only rebuild the
 * page after a POST in the same session. The JSON list actions all answer with a "list" entry and
 * a "page" entry.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.B2B.Web.Business;
using NorvoDor.B2B.Web.ActionFilters;

namespace NorvoDor.B2B.Web.Controllers
{
    /// <summary>
    /// 订单控制器
    /// </summary>
    [UserAuthorize]
    public class OrderController : BaseController
    {
        /// <summary>
        /// 我的订单列表显示数
        /// </summary>
        private const int OrderListPagerSize = 15;

        /// <summary>
        /// 提交订单页面 - 方法
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Index()
        {
            #region 地区联动数据
            // Address data is loaded before anything else so the view always gets province and
            // address lists; a missing key leaves the matching ViewBag entry null rather than
            // failing.
            IHashObject objUserAddrRel = UserCenterBusiness.GetInstance().GetUserAddrInfo();
            IHashObjectList lstprov = objUserAddrRel.GetValue<IHashObjectList>("lstprov", null);
            IHashObjectList lstaddr = objUserAddrRel.GetValue<IHashObjectList>("lstaddr", null);
            ViewBag.lstprov = lstprov;
            ViewBag.lstaddr = lstaddr;
            #endregion

            //得到前端传递过来的查询参数
            IHashObject _params = HashPageParams();
            // Saving the parameters here lets Get_Index rebuild this page from the session; each
            // POST overwrites what an earlier one stored.
            Session["Params"] = _params;
            OrderBusiness business = OrderBusiness.GetInstance();
            IHashObject hashOrder = business.GetSubmitOrder(_params);
            // A return object that is not OK aborts the request with its "returnmessage" instead
            // of rendering a page with incomplete order data.
            if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(hashOrder)) throw new Exception(hashOrder.GetValue<string>("returnmessage"));
            ViewBag.TheType = _params.GetValue<int>("Type");

            // Only types 0 to 3 are accepted; any other value throws. Type 1 additionally carries
            // goodsid for a direct purchase.
            if (ViewBag.TheType == 0)
            {
                ViewBag.IDSTR = _params.GetValue<string>("datastr");
            }
            else if (ViewBag.TheType == 1)
            {
                ViewBag.GoodsID = _params.GetValue<string>("goodsid");
                ViewBag.IDSTR = _params.GetValue<string>("datastr");
            }
            else if (ViewBag.TheType == 2)
            {
                ViewBag.IDSTR = _params.GetValue<string>("datastr");
            }
            else if (ViewBag.TheType == 3)
            {
                ViewBag.IDSTR = _params.GetValue<string>("datastr");
            }
            else
            {
                throw new Exception("数据错误");
            }
            // The delivery type defaults to 物流送货 when the form does not send it.
            ViewBag.Delivery_Type = _params.GetValue<int>("delivery_type", (int)NorvoDor.Utils.EnumUtils.Delivery_Type.物流送货);

            // The whole GetSubmitOrder hash, not just one entry of it, becomes the view model.
            ViewData.Model = hashOrder;
            return View();
        }

        /// <summary>
        /// Reads no request values: it shows the quick-order view with address data, TheType 4 and
        /// a pager of one page positioned on page 1.
        /// </summary>
        public ActionResult FastOrder()
        {
            #region 地区联动数据
            IHashObject objUserAddrRel = UserCenterBusiness.GetInstance().GetUserAddrInfo();
            IHashObjectList lstprov = objUserAddrRel.GetValue<IHashObjectList>("lstprov", null);
            IHashObjectList lstaddr = objUserAddrRel.GetValue<IHashObjectList>("lstaddr", null);
            ViewBag.lstprov = lstprov;
            ViewBag.lstaddr = lstaddr;
            #endregion

            ViewBag.TheType = 4;

            IHashObject pageInfo = new HashObject();
            pageInfo.Add("allpage", 1);
            pageInfo.Add("curpage", 1);
            ViewBag.PageInfo = pageInfo;

            return View();
        }

        /// <summary>
        /// 用于提交订单页面 - 获取列表分页数据
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GoodsSKU_GetPageData()
        {
            // The reply starts as a return object with an empty message and null data; the list
            // and pager are then added under "list" and "page".
            IHashObject _hashReturn = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            IHashObject _params = HashPageParams();
            IHashObject _hashPage = new HashObject();

            // Six goods per page; _hashPage is passed by ref and filled with the paging figures
            // that go out under "page".
            IHashObjectList lstGoodsSKU = OrderBusiness.GetInstance().GetGoodsSKUPagerData(_params, 6, ref _hashPage);
            _hashReturn.Add("list", lstGoodsSKU);
            _hashReturn.Add("page", _hashPage);

            // Sent with content type text/html rather than application/json.
            return Json(_hashReturn, "text/html", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 更换所有商品的弹出框列表数据
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetSearchChangeGoodsList()
        {
            IHashObject _hashReturn = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("", null);

            //得到前端传递过来的查询参数
            IHashObject _params = HashPageParams();
            // Same flow as GoodsSKU_GetPageData, but the goods query asks for 50 rows per page.
            IHashObject _hashPage = new HashObject();

            //查询商品的列表信息
            IHashObjectList lstGoodsSKU = OrderBusiness.GetInstance().GetGoodsSKUPagerData(_params, 50, ref _hashPage);

            //返回的数据信息
            _hashReturn.Add("list", lstGoodsSKU);
            _hashReturn.Add("page", _hashPage);

            return Json(_hashReturn, "text/html", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 提交订单页面 - 成功页面
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderSubmitSuccess(string id)
        {
            OrderBusiness business = OrderBusiness.GetInstance();
            // Unlike SubmitOrderSuccess, the result is not checked, and an empty id is not
            // redirected, before its "data" entry becomes the model.
            IHashObject hashOrder = business.SubmitOrderSuccess(id);
            ViewData.Model = hashOrder.GetValue<IHashObject>("data");
            return View();
        }

        /// <summary>
        /// 添加网上订单 - get方法
        /// </summary>
        /// <returns></returns>
        [ActionName("Index"), HttpGet]
        public ActionResult Get_Index()
        {
            // The parameters come from the session rather than the request. If "Params" is absent
            // or not an IHashObject, the user is sent home.
            IHashObject _params = Session["Params"] as IHashObject;
            if (_params == null)
            {
                return Redirect("~/Home/Index");
            }
            OrderBusiness business = OrderBusiness.GetInstance();

            IHashObject hashOrder = business.GetSubmitOrder(_params);
            // Same check as the POST Index: a failed business result throws with its message.
            if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(hashOrder)) throw new Exception(hashOrder.GetValue<string>("returnmessage"));
            // The POST Index keeps its form in the session; here it is read again, Type as the same
            // int (0 cart, 1 buy now; the other types are not shown again).
            ViewBag.TheType = _params.GetValue<int>("Type");
            // Only Type 0 and 1 pass here, so a session saved by a POST with Type 2 or 3 makes
            // this GET throw.
            if (ViewBag.TheType == 0)
            {
                ViewBag.IDSTR = _params.GetValue<string>("datastr");
            }
            else
            {
                if (ViewBag.TheType == 1)
                {
                    ViewBag.GoodsID = _params.GetValue<string>("goodsid");
                    ViewBag.IDSTR = _params.GetValue<string>("datastr");
                }
                else
                {
                    throw new Exception("数据错误");
                }
            }

            ViewData.Model = hashOrder;

            #region 地区联动数据
            // Only the address list is set, with no province list, unlike the POST Index.
            IHashObject objUserAddrRel = UserCenterBusiness.GetInstance().GetUserAddrInfo();
            IHashObjectList lstaddr = objUserAddrRel.GetValue<IHashObjectList>("lstaddr", null);
            ViewBag.lstaddr = lstaddr;
            #endregion

            return View();
        }
        
        /// <summary>
        /// 提交订单 - 方法
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult SubmitOrder()
        {
            IHashObject _params = HashPageParams();
            OrderBusiness business = OrderBusiness.GetInstance();
            // The form values go to the business layer unchanged, and its return hash is sent back
            // as JSON with the default content type.
            IHashObject hashReturnData = business.SubmitOrder(_params);
            return Json(hashReturnData);
        }

        /// <summary>
        /// 订单提交成功页面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult SubmitOrderSuccess(string id)
        {
            // An empty id never reaches the business layer. The relative "../Home/Index" is
            // resolved against the current URL, while the failure branch below uses
            // "~/Home/Index".
            if (string.IsNullOrEmpty(id))
            {
                return Redirect("../Home/Index");
            }
            OrderBusiness business = OrderBusiness.GetInstance();
            IHashObject hashOrder = business.SubmitOrderSuccess(id);
            // A failed return object redirects home; a successful one shows the placed order on the
            // same page as OrderSubmitSuccess.
            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(hashOrder))
            {
                return Redirect("~/Home/Index");
            }
            else
            {
                ViewData.Model = hashOrder.GetValue<IHashObject>("data");
            }
            return View("OrderSubmitSuccess");
        }

        /// <summary>
        /// 订单详细
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserAuthorize]
        public ActionResult OrderDetail(string id)
        {
            string orderId = id;
            // Without an id the user goes back to the order list instead of the detail view.
            if (string.IsNullOrEmpty(orderId)) return RedirectToAction("MyOrder");

            IHashObject hashParams = new HashObject();
            hashParams["orderid"] = orderId;
            OrderDetailBusiness business = OrderDetailBusiness.GetInstance();
            IHashObject hashReturnInfo = business.GetOrderInfo(hashParams);

            IHashObject hashOrderData = hashReturnInfo.GetValue<IHashObject>("objdata", null);
            // A result without "objdata", for example when no order matches, also sends the user
            // back to the list.
            if (hashOrderData == null) return RedirectToAction("MyOrder");

            // The id is written into the order data so the view can read it from the same hash.
            hashOrderData["orderid"] = orderId;
            ViewBag.OrderData = hashOrderData;
            return View();
        }

        /// <summary>
        /// 订单详细 - 导出表格
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserAuthorize]
        public ActionResult OrderDetail_Export(string id)
        {
            // The id is passed on without an empty check, unlike OrderDetail.
            IHashObject hashParams = new HashObject();
            hashParams["orderid"] = id;
            OrderDetailBusiness business = OrderDetailBusiness.GetInstance();
            IHashObject hashReturnInfo = business.GetOrderInfo_Export(hashParams);

            // The business layer supplies the finished file bytes under "data" and the order code
            // used for the file name under "ordercode".
            byte[] outContent = hashReturnInfo.GetValue<byte[]>("data");
            
            Response.Charset = "UTF-8";
            Response.ContentEncoding = System.Text.Encoding.GetEncoding("UTF-8");
            //你要输出的文件类型，excel也能据此识别出excel文件  
            Response.ContentType = "application/octet-stream";
            //文件名为订单编号.xls，文件名encoding一下，防止乱码
            Response.AddHeader("Content-Disposition", "attachment; filename=" + Server.UrlEncode(hashReturnInfo.GetValue<string>("ordercode") + ".xls"));
            // The bytes are written straight to the response; the attachment header makes the
            // browser save them as "<ordercode>.xls", URL-encoded.
            Response.BinaryWrite(outContent);
            //刷新缓冲区  
            Response.Flush();

            //结束  
            Response.End();

            // Response.End has already closed the response, so the EmptyResult only satisfies the
            // return type and writes nothing more.
            return new EmptyResult();
        }

        /// <summary>
        /// 我的订单首页
        /// </summary>
        /// <returns></returns>
        [UserAuthorize]
        public ActionResult MyOrder()
        {
            // Request.Params searches the query string, form, cookies and server variables; a
            // missing or empty "orderstt" becomes "1".
            string orderStt = Request.Params["orderstt"];
            if (string.IsNullOrEmpty(orderStt)) orderStt = "1";
            IHashObject pageInfo = new HashObject();
            pageInfo.Add("allpage", 1);
            pageInfo.Add("curpage", 1);
            ViewBag.PageInfo = pageInfo;
            ViewData["orderstt"] = orderStt;
            // Today's date in yyyy-MM-dd form, for example 2024-03-05, is handed to the view.
            ViewData["datetime"] = DateTime.Now.ToString("yyyy-MM-dd");
            return View();
        }

        /// <summary>
        /// 我的订单列表分组获取数据
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult MyOrder_GetPageData()
        {
            IHashObject _hashReturn = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            // When the session check reports true, the hash it filled is returned as is and no
            // order data is queried.
            if (IsLostSessionForJsonResult(ref _hashReturn))
            {
                return Json(_hashReturn);
            }

            IHashObject _params = HashPageParams();
            IHashObject _hashPage = new HashObject();
            // Page size comes from OrderListPagerSize, so each page holds 15 orders.
            IHashObjectList lstData = MyOrderBusiness.GetInstance().GetOrderListPagerData(_params, OrderListPagerSize, ref _hashPage);

            _hashReturn.Add("list", lstData);
            _hashReturn.Add("page", _hashPage);

            return Json(_hashReturn, "text/html", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 我的订单列表 - 确认收货
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult MyOrder_SureReceipt()
        {
            string orderId = Request.Params["orderid"];
            IHashObject _hashReturn = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            if (IsLostSessionForJsonResult(ref _hashReturn))
            {
                return Json(_hashReturn);
            }

            // A missing orderid is answered with returndata -1 and a message, without calling the
            // business layer.
            if (string.IsNullOrEmpty(orderId))
            {
                _hashReturn["returndata"] = -1;
                _hashReturn["returnmessage"] = "参数错误！";
                return Json(_hashReturn);
            }

            IHashObject _params = new HashObject();
            _params["orderid"] = orderId;
            // The business result replaces the prepared return object entirely, so the client gets
            // whatever SureReceipt returns.
            _hashReturn = MyOrderBusiness.GetInstance().SureReceipt(_params);
            return Json(_hashReturn);
        }

        /// <summary>
        /// 我的订单列表 - 删除订单
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult MyOrder_Del()
        {
            string orderId = Request.Params["orderid"];
            IHashObject _hashReturn = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            if (IsLostSessionForJsonResult(ref _hashReturn))
            {
                return Json(_hashReturn);
            }

            if (string.IsNullOrEmpty(orderId))
            {
                _hashReturn["returndata"] = -1;
                _hashReturn["returnmessage"] = "参数错误！";
                return Json(_hashReturn);
            }

            IHashObject _params = new HashObject();
            _params["orderid"] = orderId;
            // As in MyOrder_SureReceipt, DelOrder's result replaces the prepared reply.
            _hashReturn = MyOrderBusiness.GetInstance().DelOrder(_params);
            return Json(_hashReturn);
        }

        /// <summary>
        /// 获取订单对应的商品信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetOrderGoodsDetail()
        {
            IHashObject _params = HashPageParams();

            // No session check is made, unlike the other order-list actions.
            IHashObject _hashReturn = OrderDetailBusiness.GetInstance().GetOrderGoodsDetail(_params);
            // The business hash is sent as text/html with AllowGet, like the paging actions.
            return Json(_hashReturn, "text/html", JsonRequestBehavior.AllowGet);
        }
    }
}
