/*
 * Handles payment orders for the B2B site: loads bank accounts, saves, reads, lists, marks paid
 * and deletes payment orders, and reads payment configuration, each by running stored procedures
 * on a DbHelper the caller supplies. Most methods add input and output parameters, execute, and
 * treat a negative errorcode output as failure, copying errmessage into returnmessage with
 * returndata -1. SavePayOrder is the one multi-step write: it stores each selected order id under
 * a fresh key, then saves the payment order with that key, within a transaction it opens and ends
 * only if the caller has not already begun one. GetPayOrderDetailByID chains two reads and
 * attaches the order lines to the header row.
 */
using System;
using System.Data;
using Carpa.Web.Script;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.PayBase
{
    /// <summary>
    /// 付款相关数据
    /// </summary>
    public class PayData
    {
        /// <summary>
        /// Created on the first GetInstance call and returned on every later call.
        /// </summary>
        private static PayData data = null;

        /// <summary>
        /// PayData实例
        /// </summary>
        /// <returns></returns>
        public static PayData GetInstance()
        {
            if (data == null)
                data = new PayData();
            return data;
        }

        /// <summary>
        /// 获取银行账户列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObjectList GetBankAccountList(DbHelper db) 
        {
            // Receives the errorcode and errmessage output values once the procedure has run.
            IHashObject outputvalue = new HashObject();
            db.AddOutputParameter("errorcode", ""); 
            db.AddOutputParameter("errmessage", "");
            DataTable dt = db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetAccount", ref outputvalue);
            // A negative errorcode returns an empty list instead of an error object.
            if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
            {
                return new HashObjectList();
            }
            return dt.ConvertDataTableToHashObjectList();
        }

        /// <summary>
        /// 保存付款单
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject SavePayOrder(DbHelper _db, IHashObject Param)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            string userid = Param.GetValue<string>("userid");                                 //用户编号
            // Both values are read as enums here; their integer forms are what is passed to the
            // procedure below.
            EnumUtils.PayOrder_OrderForm paytype = Param.GetValue<EnumUtils.PayOrder_OrderForm>("paytype");  //付款类型(0:其他 1:定金 2：预付款)
            EnumUtils.PayOrder_PayType paymode = Param.GetValue<EnumUtils.PayOrder_PayType>("paymode");      //付款方式（1:银行转账 2： 微信支付宝支付）
            string ogorderid = Param.GetValue<string>("ogorderid","");                       //原始订单ID "id1;id2;id3"
            string accountid = Param.GetValue<string>("accountid", "");                      //银行账户编号
            string imgsrc = Param.GetValue<string>("imgsrc", "");                            //图片路径
            string img = Param.GetValue<string>("img", "");//图片
            string explain = Param.GetValue<string>("explain", "");                           //付款摘要
            decimal total = Param.GetValue<decimal>("total");//付款总额   

            // Records whether a transaction was already open, so this method only begins, commits
            // or rolls back a transaction it started itself and leaves a caller's transaction for
            // the caller to end.
            bool isBeginByOutside = _db.HasBegunTransaction;
            try
            {
                // Starting here keeps the order id inserts and the save below in one unit when
                // this method owns the transaction.
                if (!isBeginByOutside) _db.BeginTransaction();

                // One new key per call groups every order id stored below; the same key is then
                // passed as @key to the save procedure.
                string key = Cuid.NewCuid().ToString();//字典建

                // Only the prepen payment type uses the order id list; every other type sends an
                // empty @key below.
                if (paytype == EnumUtils.PayOrder_OrderForm.prepen)
                {
                    // Empty entries are dropped, so "a;;b;" yields two ids and ";;" yields none,
                    // which rejects the request.
                    string[] orderEntries = ogorderid.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (orderEntries.Length <= 0) { 
                        // This rollback and the later ones check both flags, so a transaction
                        // begun by the caller is never rolled back from inside this method.
                        if (!isBeginByOutside && _db.HasBegunTransaction) { 
                            _db.RollbackTransaction(); 
                        } 
                        return AppUtils.ReturnObject.GetReturnObject("请选择需要付款的订单", null); 
                    }

                    // Each id is stored by its own procedure call under the shared key, so three
                    // ids make three calls with one key.
                    foreach (string item in orderEntries)
                    {
                        _db.AddParameter("@Key", key);
                        _db.AddParameter("@Data", item);
                        _db.ExecuteNonQueryProcedure("FZDealVarchar8000");
                    }
                }


                _db.AddParameter("@userid", userid);//用户编号
                _db.AddParameter("@paytype", (int)paytype);//付款类型(0:其他 1:定金 2：预付款)
                _db.AddParameter("@paymode", (int)paymode);//付款方式（1:银行转账 2： 微信支付宝支付）
                // The key is sent only for prepen; other types send an empty string so the save
                // procedure gets no order list.
                if (paytype == EnumUtils.PayOrder_OrderForm.prepen)
                {
                    _db.AddParameter("@key", key);//原始订单ID "id1;id2;id3" 
                }
                else
                {
                    _db.AddParameter("@key", "");//原始订单ID "id1;id2;id3" 
                }

                // The payment date is the server's current local time rather than a value from the
                // request.
                _db.AddParameter("@paydate", DateTime.Now);//付款日期
                _db.AddParameter("@paytotal", total);
                // Only when paymode is Yes are the image path and image passed; otherwise both are
                // sent empty, while accountid is passed in either case.
                if (paymode == EnumUtils.PayOrder_PayType.Yes)
                {
                    _db.AddParameter("@accountid", accountid);//银行账户编号
                    _db.AddParameter("@ImgSrc", imgsrc);//图片路径
                    _db.AddParameter("@Img", img);//图片
                }
                else
                {
                    _db.AddParameter("@accountid", accountid);//银行账户编号
                    _db.AddParameter("@ImgSrc","");//图片路径
                    _db.AddParameter("@Img", "");//图片
                }
                _db.AddParameter("@explain", explain);//付款摘要 
                
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.AddOutputParameter("orderid", "");
                // The save procedure reports failure through errorcode and returns the new payment
                // order id through orderid.
                IHashObject outputvalue = _db.ExecuteOutputParameterProcedure("pB2B_PayOrder_Save");

                // On a negative errorcode the procedure's message is returned with returndata -1
                // after rolling back any transaction this method began.
                if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
                {
                    returnob["returndata"] = -1;
                    returnob["returnmessage"] = outputvalue["errmessage"];
                    if (!isBeginByOutside && _db.HasBegunTransaction)
                    {
                        _db.RollbackTransaction();                                          //返回错误提示信息
                    }
                    return returnob;
                }
                returnob.Add("orderid", outputvalue.GetValue<string>("orderid"));//返回付款单ID
                // Appends an underscore and a fresh id to the order id, so each call yields a
                // distinct number for the same order; order P1 gives "P1_" followed by a new id.
                returnob.Add("out_trade_no", outputvalue.GetValue<string>("orderid") + '_' + Cuid.NewCuid().ToString() );//支付宝支付时候的付款单编号
                // Commits only when this method began the transaction; otherwise committing is
                // left to the caller.
                if (!isBeginByOutside && _db.HasBegunTransaction)
                {
                    _db.CommitTransaction();
                }
                return returnob;

            }
            catch (Exception ex)
            {
                // Any exception rolls back a transaction this method began and returns the
                // exception message as the error text.
                if (!isBeginByOutside && _db.HasBegunTransaction)
                {
                    _db.RollbackTransaction();
                }

                return AppUtils.ReturnObject.GetReturnObject(ex.Message, null);
            }
        }


        /// <summary>
        /// 通过订单ID获取付款单数据
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetPayOrderByID(DbHelper _db, IHashObject Param)
        { 
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            string orderid = Param.GetValue<string>("orderid");                                   //付款单ID
            string userid = Param.GetValue<string>("userid");//用户ID
            IHashObject outputvalue = new HashObject();
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@orderid", orderid);
            
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetOrder", ref outputvalue);

            // A negative errorcode returns returndata -1 with the procedure's message before any
            // rows are read.
            if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
            {
                returnob["returndata"] = -1;
                returnob["returnmessage"] = outputvalue["errmessage"];
                return returnob;
            }

            // Only the first row is returned, under the key data; no rows gives a "data fetch
            // failed" object from ReturnObject.GetInstance() instead.
            if (dt != null && dt.Rows.Count > 0)
            {
                IHashObjectList result = dt.ConvertDataTableToHashObjectList();   //转化为HashList 
                returnob.Add("data", result[0]);   //返回当前结果
                return returnob;
            }
            return  ReturnObject.GetInstance().GetReturnObject("数据获取失败", null);                                      //返回错误提示信息
        }

        /// <summary>
        /// 获取付款单详情
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject GetPayOrderDetailByID(DbHelper _db, IHashObject Param)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            string orderid = Param.GetValue<string>("orderid");                                   //付款单ID
            string userid = Param.GetValue<string>("userid");//用户ID
            IHashObject outputvalue = new HashObject();
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@orderid", orderid);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetOrder", ref outputvalue);

            if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
            {
                returnob["returndata"] = -1;
                returnob["returnmessage"] = outputvalue["errmessage"];
                return returnob;
            }

            // Holds the header row; the method returns early when no header is found, so the
            // detail query runs only for an existing payment order.
            IHashObject temp;
            if (dt != null && dt.Rows.Count > 0)
            {
                IHashObjectList result = dt.ConvertDataTableToHashObjectList();   //转化为HashList 
                temp = result[0];                                                //获取付款单详情
            }
            else
            {
                return ReturnObject.GetInstance().GetReturnObject("数据获取失败", null);                                      //返回错误提示信息
            }

            // A fresh output object and the same userid and orderid parameters are added again for
            // the second procedure call.
            outputvalue = new HashObject();
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@orderid", orderid);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            dt = _db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetOrderDetail", ref outputvalue);
            // A failure in the detail query returns an error result even though the header was
            // already found.
            if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
            {
                returnob["returndata"] = -1;
                returnob["returnmessage"] = outputvalue["errmessage"];
                return returnob;
            }

            IHashObjectList orderlist = dt.ConvertDataTableToHashObjectList();   //转化为HashList 
            // The detail rows are attached to the header row under ogorderlist, and the combined
            // row is returned under data.
            temp.Add("ogorderlist", orderlist);//获取付款单详细订单列表
            returnob.Add("data", temp);
            return returnob;
        }

        /// <summary>
        /// 付款单支付成功
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject PaySuccess(DbHelper _db, IHashObject Param)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);

            string userid = Param.GetValue<string>("userid");//用户ID
            string orderid = Param.GetValue<string>("orderid");//订单ID

            _db.AddParameter("@userid", userid); //用戶ID
            _db.AddParameter("@orderid", orderid);//订单ID
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");

            IHashObject outputvalue = _db.ExecuteOutputParameterProcedure("pB2B_PaySucceed");


            // Only a negative errorcode changes the result; otherwise the default return object is
            // returned unchanged.
            if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
            {
                returnob["returndata"] = -1;
                returnob["returnmessage"] = outputvalue["errmessage"]; 
            }
            return returnob;
        }

        /// <summary>
        /// 获取付款单列表
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetOrderListPagerData(IHashObject Params, DbHelper _db)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            int orderstt = Params.GetValue<int>("orderstt", -1);//-1：全部,0:部分付款，1：全部付款
            string searchtext = Params.GetValue<string>("searchtext", "");
            // startindex defaults to 0 here, while the goods list methods default to 1.
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);
            // The user id comes from the signed-in user rather than from Params.
            string userid = AppUtils.UserInfo.UserID;//用户ID
            string startdate = Params.GetValue<string>("startdate", "");
            string enddate = Params.GetValue<string>("enddate", "");
            try
            {
                IHashObjectList lstdata = null;
                DataTable dt = null;
                IHashObject outputvalue = new HashObject();
                _db.AddParameter("begtime", startdate);
                _db.AddParameter("endtime", enddate);
                _db.AddParameter("userid", userid);
                _db.AddParameter("orderstt", orderstt);
                _db.AddParameter("searchtext", searchtext);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);//分页
                _db.AddOutputParameter("sumindex", "");
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetList", ref outputvalue);

                // lstdata stays null when no rows come back, so the result holds null rather than
                // an empty list under lstdata.
                if (dt != null && dt.Rows.Count > 0)
                {
                    lstdata = dt.ConvertDataTableToHashObjectList();
                }
                returnob["lstdata"] = lstdata;
                returnob["sumindex"] = outputvalue.GetValue<int>("sumindex", 0);
            }
            catch (Exception)
            {
                // Any exception replaces the whole result with a failure object, so lstdata and
                // sumindex are absent from it.
                returnob = AppUtils.ReturnObject.GetReturnObject("获取付款单失败", null);
            }
            return returnob;
        }

        /// <summary>
        /// 获取订单列表含未付款的订单
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetCanPayOgOrderListPagerData(IHashObject Params, DbHelper _db) 
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            string searchtext = Params.GetValue<string>("searchtext", "");
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);
            // As in the payment order list, the user id comes from the signed-in user and the page
            // defaults to records 0 through 20.
            string userid = AppUtils.UserInfo.UserID;//用户ID
            string startdate = Params.GetValue<string>("startdate", "");
            string enddate = Params.GetValue<string>("enddate", "");
            try
            {
                IHashObjectList lstdata = null;
                DataTable dt = null;
                IHashObject outputvalue = new HashObject();
                _db.AddParameter("begtime", startdate);
                _db.AddParameter("endtime", enddate);
                _db.AddParameter("userid", userid);
                _db.AddParameter("searchtext", searchtext);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);//分页
                _db.AddOutputParameter("sumindex", "");
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetCanPayOrderList", ref outputvalue);

                // lstdata stays null when no rows come back; sumindex is still read from the
                // output object.
                if (dt != null && dt.Rows.Count > 0)
                {
                    lstdata = dt.ConvertDataTableToHashObjectList();
                }
                returnob["lstdata"] = lstdata;
                returnob["sumindex"] = outputvalue.GetValue<int>("sumindex", 0);
            }
            catch (Exception)
            {
                // Any exception replaces the whole result with a failure object that lacks lstdata
                // and sumindex.
                returnob = AppUtils.ReturnObject.GetReturnObject("获取付款单失败", null);
            }
            return returnob;
        }


        /// <summary>
        /// 付款单删除
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public IHashObject PayOrder_Del(DbHelper _db, IHashObject Param)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);

            string userid = Param.GetValue<string>("userid");//用户ID
            string orderid = Param.GetValue<string>("orderid");//订单ID

            _db.AddParameter("@userid", userid); //用戶ID
            _db.AddParameter("@orderid", orderid);//订单ID
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");

            // The procedure deletes the payment order and puts the original orders back in their
            // earlier state, per its inline note; failure is reported through errorcode.
            IHashObject outputvalue = _db.ExecuteOutputParameterProcedure("pB2B_PayOrder_Delete");//删除记录，回退原始订单状态


            // Only a negative errorcode changes the result; otherwise the default return object is
            // returned unchanged.
            if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
            {
                returnob["returndata"] = -1;
                returnob["returnmessage"] = outputvalue["errmessage"];
            }
            return returnob;
        }

        /// <summary>
        /// 获取支付宝配置参数
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObject Get_AliConfig(DbHelper db)
        {
            try
            {
                DataTable dt = db.ExecuteProcedure("pB2B_Pay_GetAliPay");//获取配置
                // Returns the first configuration row; any exception is logged to a text file and
                // an empty object is returned instead.
                return dt.ConvertDataTableToHashObjectList()[0];
            }
            catch(Exception ex)
            {
                LogUtils.LogToTxt(string.Format("获取支付宝配置错误：{0}", ex.Message));
                return new HashObject();
            }
        }

        /// <summary>
        /// 获取微信支付配置参数
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObject Get_WxConfig(DbHelper db)
        {
            try
            {
                DataTable dt = db.ExecuteProcedure("pB2B_Pay_GetWxPay");
                // Returns the first configuration row; any exception is logged to a text file and
                // an empty object is returned instead.
                return dt.ConvertDataTableToHashObjectList()[0];
            }
            catch (Exception ex)
            {
                LogUtils.LogToTxt(string.Format("获取微信支付配置错误：{0}", ex.Message));
                return new HashObject();
            }
        }



        /// <summary>
        /// 获取客户付款信息
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetUserPayInfo(DbHelper _db, IHashObject Params)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            // The user id comes from the signed-in user, not from Params.
            string userid = AppUtils.UserInfo.UserID;//用户ID
            try
            {
                IHashObject infodata = null;
                DataTable dt = null;
                _db.AddParameter("userid", userid);
                dt = _db.ExecuteProcedure("pB2B_Pay_PayInfo");
                // infodata is the first row, or null when the procedure returns no rows.
                if (dt != null && dt.Rows.Count > 0)
                {
                    infodata = dt.ConvertDataTableToHashObjectList()[0];
                }
                returnob["infodata"] = infodata;
            }
            catch (Exception)
            {
                // Any exception replaces the whole result with a failure object that has no
                // infodata key.
                returnob = AppUtils.ReturnObject.GetReturnObject("获取客户付款信息失败", null);
            }
            return returnob;
        }
    }
}
