/*
 * Lists, confirms receipt of and deletes the current user's orders by running stored procedures
 * through a DbHelper the caller supplies. Each public method reads its inputs from Params with
 * defaults, adds parameters to _db, runs one procedure and maps the outcome onto a result object
 * from AppUtils.ReturnObject. A failure sets returndata to -1 and puts a message in returnmessage.
 * None of the methods opens a transaction, so any transaction is the caller's to manage. The
 * shared instance is reached through GetInstance.
 */
using System;
using Carpa.Web.Script;
using System.Data;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.OrderBase
{
    /// <summary>
    /// 我的订单数据层
    /// </summary>
    public class MyOrderData
    {
        /// <summary>
        /// The lazy singleton is not synchronised, so concurrent first calls may build extra
        /// instances. The class holds no per-instance state, so this does not change behaviour.
        /// </summary>
        private static MyOrderData data = null;

        /// <summary>
        /// 得到实例
        /// </summary>
        /// <returns></returns>
        public static MyOrderData GetInstance()
        {
            if (data == null) data = new MyOrderData();
            return data;
        }

        #region 订单列表
        /// <summary>
        /// 获取订单列表分页数据
        /// </summary>
        /// <returns></returns>
        public IHashObject GetOrderListPagerData(IHashObject Params, DbHelper _db)
        {
            IHashObject retobject = AppUtils.ReturnObject.GetReturnObject("");
            // Absent keys fall back to orderstt 1 and a window from startindex 0 to endindex 20,
            // and dates default to empty strings.
            int orderstt = Params.GetValue<int>("orderstt", 1);
            string searchtext = Params.GetValue<string>("searchtext", "");
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);
            // The user always comes from the current session, not from Params, so a caller cannot
            // list another user's orders.
            string userid = AppUtils.UserInfo.UserID;
            string startdate = Params.GetValue<string>("startdate", "");
            string enddate = Params.GetValue<string>("enddate", "");
            try
            {
                IHashObjectList lstData = null;
                DataTable dt = null;

                IHashObject out_objects = new HashObject();
                // These parameter names carry no "@" prefix, unlike the ones in SureReceipt and
                // DelOrder. Keep each name as it is when changing the call.
                _db.AddParameter("startdate", startdate);
                _db.AddParameter("enddate", enddate);
                _db.AddParameter("userid", userid);
                _db.AddParameter("orderstt", orderstt);
                _db.AddParameter("searchtext", searchtext);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);
                // sumindex is bound with an empty-string default but read back as an int, with 0
                // as the fallback.
                _db.AddOutputParameter("sumindex", "");
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Order_GetList", ref out_objects);
                // No errorcode output is bound for this procedure, so a failure only shows up as
                // an exception caught below.
                if (dt != null && dt.Rows.Count > 0)
                {
                    lstData = dt.ConvertDataTableToHashObjectList();

                }
                // lstdata stays null when there are no rows. sumindex is the total row count
                // reported by the procedure, and is 0 if none comes back.
                retobject["lstdata"] = lstData;
                retobject["sumindex"] = out_objects.GetValue<int>("sumindex", 0);
            }
            catch (Exception)
            {
                // Any exception replaces the outcome with a fixed message. lstdata and sumindex
                // may be left unset in that case.
                retobject["returndata"] = -1;
                retobject["returnmessage"] = "获取订单失败！";
            }
            return retobject;
        }
        #endregion
        #region 处理订单
        /// <summary>
        /// 确认收货
        /// </summary>
        /// <returns></returns>
        public IHashObject SureReceipt(IHashObject Params, DbHelper _db)
        {
            IHashObject retobject = AppUtils.ReturnObject.GetReturnObject("");
            // A missing orderid is sent to the procedure as an empty string.
            string orderid = Params.GetValue<string>("orderid", "");
            // The order is paired with the session user, and the procedure is left to reject
            // orders the user does not own.
            string userid = AppUtils.UserInfo.UserID;

            try
            {
                IHashObject out_objects = new HashObject();
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@orderid", orderid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Only the error-code output is inspected, and the procedure's return value is
                // ignored.
                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Order_SureReceipt", ref out_objects);
                // A negative errorcode returns the procedure's own message. A zero or positive
                // code, or no output at all, leaves the default success object.
                if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
                {
                    retobject["returndata"] = -1;
                    retobject["returnmessage"] = out_objects["errmessage"];
                    return retobject;
                }
            }
            catch
            {
                // The bare catch reports every exception as a fixed failure message and does not
                // roll anything back.
                retobject["returndata"] = -1;
                retobject["returnmessage"] = "确认收货失败！";
            }
            return retobject;
        }
        /// <summary>
        /// 删除订单
        /// </summary>
        /// <returns></returns>
        public IHashObject DelOrder(IHashObject Params, DbHelper _db)
        {
            IHashObject retobject = AppUtils.ReturnObject.GetReturnObject("");
            string orderid = Params.GetValue<string>("orderid", "");
            // DelOrder takes the same steps as SureReceipt and differs only in the procedure it
            // runs and its failure message.
            string userid = AppUtils.UserInfo.UserID;

            try
            {
                IHashObject out_objects = new HashObject();
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@orderid", orderid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Order_Del", ref out_objects);
                if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
                {
                    retobject["returndata"] = -1;
                    retobject["returnmessage"] = out_objects["errmessage"];
                    return retobject;
                }
            }
            catch
            {
                retobject["returndata"] = -1;
                retobject["returnmessage"] = "订单删除失败！";
            }
            return retobject;
        }
        #endregion

    }
}
