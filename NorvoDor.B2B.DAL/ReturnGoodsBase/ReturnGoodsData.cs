/*
 * Handles return orders for the user held in AppUtils.UserInfo.UserID: saving a new return order,
 * reading one order with its detail lines, deleting it, listing orders and returnable goods page
 * by page, and reading a summary for the user. Each method passes parameters to a stored procedure
 * through the supplied DbHelper. Saving, reading one order and deleting map a negative errorcode
 * output to returndata -1 with errmessage as returnmessage. Saving first writes each semicolon
 * separated entry under one fresh key through FZDealVarchar8000, then runs the save procedure with
 * that key, all inside one transaction when the caller has none open.
 */
using System;
using Carpa.Web.Script;
using System.Data;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.ReturnGoodsBase
{
    /// <summary>
    /// 退货类的数据处理类
    /// </summary>
    public class ReturnGoodsData
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call and reused afterwards.
        /// </summary>
        static ReturnGoodsData data = null;

        /// <summary>
        /// 获取已有实例，如果没有则创建新的实例
        /// </summary>
        /// <returns>对象</returns>
        public static ReturnGoodsData GetInstance()
        {
            if (data == null)
                data = new ReturnGoodsData();
            return data;
        }

        #region 远程

        /// <summary>
        /// 新增退货单据
        /// </summary>
        /// <param name="Param">传入参数</param>
        /// <param name="_db">数据库连接</param>
        /// <returns>执行结果</returns>
        public IHashObject SaveReturnGoodsOrder(IHashObject Param, DbHelper _db)
        {
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);

            // The user comes from the session value set at login, not from Param.
            String userid = Utils.AppUtils.UserInfo.UserID;
            // orderid and datastr are read without defaults.
            string orderid = Param.GetValue<String>("orderid");
            string datastr = Param.GetValue<String>("datastr");
            string remark = Param.GetValue<String>("remark", "");
            //判断数据库连接是否已开启事物
            bool isbegan = _db.HasBegunTransaction;
            try
            {
                if (!isbegan)
                    _db.BeginTransaction();
                //获取随机码
                string key = Cuid.NewCuid().ToString();

                //将数据保存到临时表中，解决字段超长的问题
                string[] entries = datastr.Split(';');

                foreach (string entry in entries)
                {
                    // Parameters are added anew for each entry, just before the call that uses
                    // them.
                    _db.AddParameter("@Key", key);
                    _db.AddParameter("@Data", entry);
                    _db.ExecuteNonQueryProcedure("FZDealVarchar8000");
                }


                // Runs only after every entry has been written, so the save procedure is called
                // with the key once all entries are stored.
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@orderid", orderid);
                _db.AddParameter("@key", key);
                _db.AddParameter("@remark", remark);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                IHashObject result = _db.ExecuteOutputParameterProcedure("pB2B_ReturnedOrder_Save");
                if (result != null && result.GetValue<int>("errorcode", 0) < 0)
                {
                    returnobject["returndata"] = -1;
                    returnobject["returnmessage"] = result["errmessage"];

                    // Also undoes the entry writes, since they ran in the same transaction.
                    if (!isbegan && _db.HasBegunTransaction)
                    {
                        _db.RollbackTransaction();
                    }
                    return returnobject;
                }

                if (!isbegan && _db.HasBegunTransaction)
                {
                    _db.CommitTransaction();
                }
                return returnobject;

            }
            catch (Exception ex)
            {
                if (!isbegan && _db.HasBegunTransaction)
                {
                    _db.RollbackTransaction();
                }
                // Unlike the other catch blocks in this class, this one returns the exception text
                // itself as the message.
                return Utils.AppUtils.ReturnObject.GetReturnObject(ex.Message, null);
            }
        }

        /// <summary>
        /// 根据业务单据ID获取业务信息
        /// </summary>
        /// <param name="_db">数据库操作对象</param>
        /// <param name="Param">业务单据信息</param>
        /// <returns>业务单据显示信息</returns>
        public IHashObject GetReturnGoodsOrderByID(DbHelper _db, IHashObject Param)
        {
            // Builds the result from two procedures: the order header and then its detail lines,
            // which are attached to the header under ogorderlist.
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            string orderid = Param.GetValue<string>("orderid");
            string userid = Utils.AppUtils.UserInfo.UserID;

            IHashObject info = new HashObject();

            _db.AddParameter("@userid", userid);
            _db.AddParameter("@orderid", orderid);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            // There is no try block here, so an exception from either procedure reaches the
            // caller.
            DataTable orderdatatable = _db.ExecuteProcedureAndOutputParameter("pB2B_ReturnedOrder_GetOrder", ref info);
            IHashObject order;
            if (info != null && info.GetValue<int>("errorcode", 0) < 0)
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = info["errmessage"];
                return returnobject;
            }

            // Only the first header row is used; no row at all yields 数据获取失败.
            if (orderdatatable != null && orderdatatable.Rows.Count > 0)
            {
                IHashObjectList lstorder = DataUtils.ConvertDataTableToHashObjectList(orderdatatable);
                order = lstorder[0];
            }
            else
            {
                return ReturnObject.GetInstance().GetReturnObject("数据获取失败", null);
            }


            // A fresh object so the detail call's outputs are read on their own, not mixed with
            // those of the header call.
            info = new HashObject();

            _db.AddParameter("@userid", userid);
            _db.AddParameter("@orderid", orderid);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            orderdatatable = _db.ExecuteProcedureAndOutputParameter("pB2B_ReturnedOrder_GetDetail", ref info);
            if (info != null && info.GetValue<int>("errorcode", 0) < 0)
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = info["errmessage"];
                return returnobject;
            }

            // An order with no detail rows is also reported as 数据获取失败 rather than returned without
            // lines.
            if (orderdatatable != null && orderdatatable.Rows.Count > 0)
            {
                IHashObjectList detaillist = DataUtils.ConvertDataTableToHashObjectList(orderdatatable);
                order.Add("ogorderlist", detaillist);
            }
            else
            {
                return ReturnObject.GetInstance().GetReturnObject("数据获取失败", null);
            }

            // The requested id overwrites any orderid column that came with the header row.
            order["orderid"] = orderid;

            returnobject.Add("data", order);
            return returnobject;
        }

        /// <summary>
        /// 获取退货单列表
        /// </summary>
        /// <param name="Params">传入参数</param>
        /// <param name="_db">数据库连接</param>
        /// <returns>执行结果</returns>
        public IHashObject GetOrderListPagerData(IHashObject Params, DbHelper _db)
        {
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            //快捷选择
            int orderstt = Params.GetValue<int>("orderstt", 0);
            //模糊搜索
            string searchtext = Params.GetValue<string>("searchtext", "");
            // Paging bounds default to 0 and 20 and go to the procedure as given; sumindex comes
            // back as an output and is returned beside the page.
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);

            string userid = Utils.AppUtils.UserInfo.UserID;
            //日期搜索
            string startDate = Params.GetValue<string>("startdate", "");
            string endDate = Params.GetValue<string>("enddate", "");

            try
            {
                // Stays null when no rows come back, so lstdata is then null rather than an empty
                // list.
                IHashObjectList res = null;
                DataTable dt = null;
                IHashObject Params_in = new HashObject();

                _db.AddParameter("begtime", startDate);
                _db.AddParameter("endtime", endDate);
                _db.AddParameter("userid", userid);
                _db.AddParameter("orderstt", orderstt);
                _db.AddParameter("searchtext", searchtext);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);
                _db.AddOutputParameter("sumindex", "");
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_ReturnedOrder_GetList", ref  Params_in);
                if (dt != null && dt.Rows.Count > 0)
                {
                    res = DataUtils.ConvertDataTableToHashObjectList(dt);
                }

                returnobject["lstdata"] = res;
                // A missing sumindex output reads as 0.
                returnobject["sumindex"] = Params_in.GetValue<int>("sumindex", 0);
            }
            catch (Exception)
            {
                returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("获取退货单失败", null);
            }

            return returnobject;
        }

        /// <summary>
        /// 删除退货单
        /// </summary>
        /// <param name="_db">数据库连接</param>
        /// <param name="Param">传入参数</param>
        /// <returns>执行结果</returns>
        public IHashObject ReturnGoodsOrder_Del(DbHelper _db, IHashObject Param)
        {
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);

            // Deletion uses only the session user and the order id; the procedure's errorcode
            // alone decides success.
            string userid = Utils.AppUtils.UserInfo.UserID;
            string billID = Param.GetValue<String>("orderid");

            _db.AddParameter("@userid", userid);
            _db.AddParameter("@orderid", billID);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            IHashObject info = _db.ExecuteOutputParameterProcedure("pB2B_ReturnedOrder_Delete");
            if (info != null && info.GetValue<int>("errorcode", 0) < 0)
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = info["errmessage"];
                return returnobject;
            }
            return returnobject;
        }

        /// <summary>
        /// 获取可退货商品列表_pager
        /// </summary>
        /// <param name="Params">传入参数</param>
        /// <param name="_db">数据库连接</param>
        /// <returns>执行结果</returns>
        public IHashObject GetCanReturnListPagerData(IHashObject Params, DbHelper _db)
        {
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            //模糊搜索
            string searchtext = Params.GetValue<string>("searchtext", "");
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);

            string userid = Utils.AppUtils.UserInfo.UserID;
            //日期搜索
            string startDate = Params.GetValue<string>("startdate", "");
            string endDate = Params.GetValue<string>("enddate", "");

            //订单ID
            string orderid = Params.GetValue<string>("orderid", "");

            // A blank order id, such as "" or "  ", is sent as "0"; any other value is sent
            // untrimmed.
            if (string.IsNullOrEmpty(orderid.Trim()))
                orderid = "0";

            try
            {
                IHashObjectList res = null;
                DataTable dt = null;
                IHashObject Params_in = new HashObject();

                _db.AddParameter("begtime", startDate);
                _db.AddParameter("endtime", endDate);
                _db.AddParameter("userid", userid);
                _db.AddParameter("searchtext", searchtext);
                _db.AddParameter("orderid", orderid);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);
                _db.AddOutputParameter("sumindex", "");
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Same paging inputs and outputs as GetOrderListPagerData, with the order id
                // added.
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetCanReturnedList", ref  Params_in);
                if (dt != null && dt.Rows.Count > 0)
                {
                    res = DataUtils.ConvertDataTableToHashObjectList(dt);
                }

                returnobject["lstdata"] = res;
                returnobject["sumindex"] = Params_in.GetValue<int>("sumindex", 0);
            }
            catch (Exception)
            {
                returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("获取可退货商品失败", null);
            }

            return returnobject;
        }

        /// <summary>
        /// 获取退货列表上方提示消息
        /// </summary>
        /// <param name="Params">参数集合</param>
        /// <param name="_db">数据库对象</param>
        /// <returns>执行结果</returns>
        public IHashObject GetUserReturnInfo(DbHelper _db, IHashObject Params)
        {
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);

            string userid = Utils.AppUtils.UserInfo.UserID;

            try
            {
                IHashObject res = null;
                DataTable dt = null;

                _db.AddParameter("userid", userid);

                // A plain procedure call with no output parameters; only the first returned row is
                // kept.
                dt = _db.ExecuteProcedure("pB2B_ReturnedOrder_Total");

                if (dt != null && dt.Rows.Count > 0)
                {
                    res = DataUtils.ConvertDataTableToHashObjectList(dt)[0];
                }

                // infodata is null when the procedure returns no rows.
                returnobject["infodata"] = res;
            }
            catch (Exception)
            {
                returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("获取客户退货金额信息失败", null);
            }

            return returnobject;
        }
        #endregion
    }
}
