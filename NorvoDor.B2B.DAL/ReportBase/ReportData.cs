/*
 * Runs the B2B report stored procedures for orders, order payments, returns, goods and payments,
 * and packs each result into a hash object for the caller. Every public method follows the same
 * path. It reads filters from the parameter object and binds them, plus errorcode/errmessage
 * outputs, on the DbHelper it is given. It then runs one procedure and either returns an error
 * object when errorcode is negative or attaches the returned rows. Date filters are reparsed and
 * rebound as yyyy-MM-dd day strings. Apart from the lazily created shared instance, the class
 * keeps no state between calls.
 */
using Carpa.Web.Script;
using NorvoDor.Utils;
using static NorvoDor.Utils.EnumUtils;
using System;
using System.Data;
namespace NorvoDor.B2B.DAL.ReportBase
{
    public class ReportData
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; it is created on the first request and the
        /// same object is returned after that.
        /// </summary>
        private static ReportData data = null;
        public static ReportData GetInstance()
        {
            if (data == null)
                data = new ReportData();
            return data;
        }
        /// <summary>
        /// 获得订单报表
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetOrderReport(Carpa.Web.Script.DbHelper _db, IHashObject Param)
        {
            // Starts from the default return object. The error branch overwrites returndata and
            // returnmessage, while the success path adds listdata and, only when empty, sumindex.
            IHashObject returnResult = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();

            string userid = Param.GetValue<string>("userid");
            string datetime = Param.GetValue<string>("datetime");
            // datetype is read as the OrderYearReport_Type enum and bound as its integer value, so
            // the procedure receives the enum's numeric code rather than its name.
            OrderYearReport_Type datetype = Param.GetValue<OrderYearReport_Type>("datetype");

            IHashObject outputResult;
            _db.AddParameter("@userid", userid);
            // Convert.ToDateTime parses the incoming text and ToString("yyyy-MM-dd") drops any
            // time of day, so only the calendar day reaches @DateTime. Text that cannot be parsed
            // throws FormatException here, before the procedure runs, and this method does not
            // catch it.
            _db.AddParameter("@DateTime", Convert.ToDateTime(datetime).ToString("yyyy-MM-dd"));
            _db.AddParameter("@DateType", (int)datetype);
            // Output parameters are registered with empty defaults and come back by name in
            // outputResult after the procedure runs.
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Report_Order", out outputResult);


            // A negative errorcode means the procedure reported failure: its errmessage is copied
            // and any rows are ignored. A missing output object, or a code of zero or more, falls
            // through to the row handling.
            if (outputResult != null && outputResult.GetValue<int>("errorcode", 0) < 0)
            {
                returnResult["returndata"] = -1;
                returnResult["returnmessage"] = outputResult["errmessage"];
                return returnResult;
            }

            // With no rows, listdata is still set to an empty list so callers can enumerate it.
            // Only in this empty case is sumindex written, as 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                returnResult["listdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            else
            {
                returnResult["listdata"] = new HashObjectList();
                returnResult["sumindex"] = 0;
            }

            return returnResult;
        }

        /// <summary>
        /// 获得订单回款报表
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetPayOrderReport(Carpa.Web.Script.DbHelper _db, IHashObject Param)
        {
            IHashObject returnResult = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();

            // Same flow as GetOrderReport, but over a start/end range bound as @BeginDateTime and
            // @EndDateTime, each cut down to a day string.
            string userid = Param.GetValue<string>("userid");
            string startdate = Param.GetValue<string>("startdate");
            string enddate = Param.GetValue<string>("enddate");

            IHashObject outputResult;
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@BeginDateTime", Convert.ToDateTime(startdate).ToString("yyyy-MM-dd"));
            _db.AddParameter("@EndDateTime", Convert.ToDateTime(enddate).ToString("yyyy-MM-dd"));
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Report_PayOrderDetail", out outputResult);


            if (outputResult != null && outputResult.GetValue<int>("errorcode", 0) < 0)
            {
                returnResult["returndata"] = -1;
                returnResult["returnmessage"] = outputResult["errmessage"];
                return returnResult;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                returnResult["listdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            else
            {
                returnResult["listdata"] = new HashObjectList();
            }

            return returnResult;
        }

        /// <summary>
        /// 获得退货报表
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetReturnOrderReport(Carpa.Web.Script.DbHelper _db, IHashObject Param)
        {
            IHashObject returnResult = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();

            string userid = Param.GetValue<string>("userid");
            string startdate = Param.GetValue<string>("startdate");
            string enddate = Param.GetValue<string>("enddate");

            IHashObject outputResult;
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@BeginDateTime", Convert.ToDateTime(startdate).ToString("yyyy-MM-dd"));
            _db.AddParameter("@EndDateTime", Convert.ToDateTime(enddate).ToString("yyyy-MM-dd"));
            // Two extra outputs carry totals for the range. They are registered alongside
            // errorcode and errmessage and read back by name after the error check.
            _db.AddOutputParameter("sumtotal", "");
            _db.AddOutputParameter("sumqty", "");
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Report_ReturnedOrder", out outputResult);


            if (outputResult != null && outputResult.GetValue<int>("errorcode", 0) < 0)
            {
                returnResult["returndata"] = -1;
                returnResult["returnmessage"] = outputResult["errmessage"];
                return returnResult;
            }

            // Totals are read as decimals only after the error check passes, so an error result
            // never carries sumtotal or sumqty.
            returnResult["sumtotal"] = outputResult.GetValue<decimal>("sumtotal");
            returnResult["sumqty"] = outputResult.GetValue<decimal>("sumqty");

            if (dt != null && dt.Rows.Count > 0)
            {
                returnResult["listdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            else
            {
                returnResult["listdata"] = new HashObjectList();
            }

            return returnResult;
        }

        /// <summary>
        /// 按天获得退货明细
        /// </summary>
        /// <returns></returns>
        public IHashObject GetDayReturnOrder(IHashObject Params, Carpa.Web.Script.DbHelper _db)
        {
            IHashObject result = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();
            // datetime defaults to an empty string, which Convert.ToDateTime rejects. That
            // exception lands in the catch below and produces the failure object.
            string datetime = Params.GetValue<string>("datetime", "");
            // startindex and endindex default to 0 and 20 and are passed straight through as the
            // paging window. sumindex is read back from the outputs.
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);
            // The user comes from AppUtils.UserInfo rather than from Params, unlike the other
            // report methods, which take userid from their parameter object.
            string userid = NorvoDor.Utils.AppUtils.UserInfo.UserID;
            try
            {
                IHashObjectList listdata = null;
                DataTable dt = null;
                IHashObject outputParam;
                _db.AddParameter("datetime", Convert.ToDateTime(datetime).ToString("yyyy-MM-dd"));
                _db.AddParameter("userid", userid);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);
                _db.AddOutputParameter("sumtotal", "");
                _db.AddOutputParameter("sumqty", "");
                _db.AddOutputParameter("sumindex", "");
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Report_ReturnedOrderDay", out outputParam);
                // Unlike the other reports, listdata stays null when no rows come back, and
                // errorcode is not inspected; sumindex falls back to 0 when absent.
                if (dt != null && dt.Rows.Count > 0)
                {
                    listdata = DataUtils.ConvertDataTableToHashObjectList(dt);
                }
                result["listdata"] = listdata;
                result["sumindex"] = outputParam.GetValue<int>("sumindex", 0);
                result["sumtotal"] = outputParam.GetValue<decimal>("sumtotal");
                result["sumqty"] = outputParam.GetValue<decimal>("sumqty");
            }
            catch (Exception)
            {

                // Any exception, whether from a bad date or the procedure call, replaces the
                // partly built result with a fresh failure object carrying 数据获取失败.
                result = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("数据获取失败");
            }
            return result;
        }

        /// <summary>
        /// 获得商品报表
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetOrderGoodsReport(Carpa.Web.Script.DbHelper _db, IHashObject Param)
        {
            IHashObject returnResult = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();

            string userid = Param.GetValue<string>("userid");
            string startdate = Param.GetValue<string>("startdate");
            string enddate = Param.GetValue<string>("enddate");
            // reporttype is read as an int, cast to OrderGoodsReport_Type and back again. Any
            // integer, even one with no named enum member, is therefore bound unchanged as
            // @reporttype.
            OrderGoodsReport_Type reporttype = (OrderGoodsReport_Type)Param.GetValue<int>("reporttype");

            IHashObject outputResult;
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@reporttype", (int)reporttype);
            _db.AddParameter("@BeginDateTime", Convert.ToDateTime(startdate).ToString("yyyy-MM-dd"));
            _db.AddParameter("@EndDateTime", Convert.ToDateTime(enddate).ToString("yyyy-MM-dd"));
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Report_OrderGoods", out outputResult);


            if (outputResult != null && outputResult.GetValue<int>("errorcode", 0) < 0)
            {
                returnResult["returndata"] = -1;
                returnResult["returnmessage"] = outputResult["errmessage"];
                return returnResult;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                returnResult["listdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            else
            {
                returnResult["listdata"] = new HashObjectList();
            }

            return returnResult;
        }

        /// <summary>
        /// 获得回款报表
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetPayMentReport(Carpa.Web.Script.DbHelper _db, IHashObject Param)
        {
            IHashObject returnResult = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();

            string userid = Param.GetValue<string>("userid");
            string startdate = Param.GetValue<string>("startdate");
            string enddate = Param.GetValue<string>("enddate");

            IHashObject outputResult;
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@BeginDateTime", Convert.ToDateTime(startdate).ToString("yyyy-MM-dd"));
            _db.AddParameter("@EndDateTime", Convert.ToDateTime(enddate).ToString("yyyy-MM-dd"));
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Report_PayOrder", out outputResult);


            if (outputResult != null && outputResult.GetValue<int>("errorcode", 0) < 0)
            {
                returnResult["returndata"] = -1;
                returnResult["returnmessage"] = outputResult["errmessage"];
                return returnResult;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                // This report returns one summary object. Only the first row is kept under data,
                // and an empty HashObject stands in when no rows come back, so this method never
                // sets listdata.
                returnResult["data"] = DataUtils.ConvertDataTableToHashObjectList(dt)[0];
            }
            else
            {
                returnResult["data"] = new HashObject();
            }

            return returnResult;
        }
    }
}
