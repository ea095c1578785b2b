/*
 * Serves the order, payment, goods and CRM report pages, plus the POST endpoints those pages query
 * for JSON data. The page actions only render views. Each data endpoint builds a hash with
 * HashPageParams and hands it to the ReportBusiness singleton. It then serializes the returned
 * hash straight back to the client. The year, month and day order reports share one business call
 * and differ only in the datetype entry they add to the hash.
 */
using System.Web;
using System.Web.Mvc;
using NorvoDor.B2B.Web.ActionFilters;
using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.Business;

namespace NorvoDor.B2B.Web.Controllers
{
    /// <summary>
    /// Being on the class, UserAuthorize runs before every action here, both the page views and the
    /// JSON endpoints.
    /// </summary>
    [ActionFilters.UserAuthorize]
    public class ReportController : BaseController
    {
        /// <summary>
        /// 年度订单统计
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderYearReport()
        {
            return View();
        }
        /// <summary>
        /// 月度订单统计
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderMonthReport()
        {
            return View();
        }
        /// <summary>
        /// 日订单统计
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderDayReport()
        {
            return View();
        }
        /// <summary>
        /// 订单货款统计
        /// </summary>
        /// <returns></returns>
        public ActionResult PayOrderReport()
        {
            return View();
        }
        /// <summary>
        /// CRM订单统计
        /// </summary>
        /// <returns></returns>
        public ActionResult ReturnOrderReport()
        {
            // Gives the view an initial paging state of page 1 of 1; no other page action in this
            // controller sets ViewBag data.
            ViewBag.PageInfo = new HashObject { { "allpage", 1 }, { "curpage", 1 } };
            return View();
        }
        /// <summary>
        /// 资金统计
        /// </summary>
        /// <returns></returns>
        public ActionResult PayMentReport()
        {
            return View();
        }
        /// <summary>
        /// 订单货品统计
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderGoodsReport()
        {
            return View();
        }

        #region 年度订单统计

        /// <summary>
        /// Every data endpoint here accepts only POST with a valid anti-forgery token. DenyGet in
        /// the Json call refuses GET as well. The JSON payload is sent with content type text/html
        /// rather than application/json.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetOrderYearReport()
        {

            var hash = this.HashPageParams();
            // This datetype value is the only thing separating the year, month and day endpoints,
            // so a change inside GetOrderReport affects all three reports.
            hash.Add("datetype", EnumUtils.OrderYearReport_Type.Year);
            IHashObject ret = ReportBusiness.GetInstance().GetOrderReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }
        #endregion

        #region 月度订单统计

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetOrderMonthReport()
        {

            var hash = this.HashPageParams();
            // Same path as the yearly report, with only the month datetype substituted.
            hash.Add("datetype", EnumUtils.OrderYearReport_Type.Month);
            IHashObject ret = ReportBusiness.GetInstance().GetOrderReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }
        #endregion

        #region 日订单统计

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetOrderDayReport()
        {

            var hash = this.HashPageParams();
            // Same path as the yearly report, with only the day datetype substituted.
            hash.Add("datetype", EnumUtils.OrderYearReport_Type.Day);
            IHashObject ret = ReportBusiness.GetInstance().GetOrderReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }

        #endregion

        #region  订单货款统计
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetPayOrderReport()
        {

            var hash = this.HashPageParams();
            IHashObject ret = ReportBusiness.GetInstance().GetPayOrderReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }

        #endregion

        #region CRM订单统计
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetReturnOrderReport()
        {

            var hash = this.HashPageParams();
            IHashObject ret = ReportBusiness.GetInstance().GetReturnOrderReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetDayReturnOrder()
        {

            // Starts from a standard return object; the list and page entries are appended to it
            // only after the business call below.
            IHashObject ret = AppUtils.ReturnObject.GetReturnObject("");
            var hash = this.HashPageParams();
            IHashObject page = new HashObject();
            ReportBusiness business = ReportBusiness.GetInstance();
            // page is passed by ref, so GetDayReturnOrder may fill or replace it. It is added to
            // the response after the call so the final object is the one returned. The literal 5
            // is passed through unchanged.
            IHashObjectList list = business.GetDayReturnOrder(hash, 5, ref page);
            ret.Add("list", list);
            ret.Add("page", page);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }
        #endregion

        #region  订单货品统计
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetOrderGoodsReport()
        {
            var hash = this.HashPageParams();
            // The whole hash from the business layer is returned as is, with no wrapping.
            IHashObject ret = ReportBusiness.GetInstance().GetOrderGoodsReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);

        }
        #endregion

        #region 资金统计
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult GetPayMentReport()
        {
            var hash = this.HashPageParams();
            // Same pattern as the other endpoints: the paging hash goes in and the business result
            // comes out untouched.
            IHashObject ret = ReportBusiness.GetInstance().GetPayMentReport(hash);
            return base.Json(ret, "text/html", JsonRequestBehavior.DenyGet);
        }
        #endregion
    }
}
