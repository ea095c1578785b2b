/*
 * Business-layer payment operations: each public method opens a DbHelper in a using block, builds
 * an IHashObject of parameters (usually with the current user id) and passes it to the PayData
 * singleton, returning that layer's result object. Saving a payment order checks input according
 * to the pay mode, takes the receiving account from the Alipay or WeChat configuration for online
 * payments, and totals the amounts parsed from a joined order string. Online payment then goes
 * through BtnAlipay_Click, which reads the stored pay total and builds a request page with
 * Submit.BuildRequest, or through QueryOrderIsSuccess, which polls the WeChat order query and
 * calls PaySuccess once the trade is paid. Two pairs of paging methods turn a page parameter into
 * a 1-based row range and fill the caller's PageData with the page count and the current page.
 */
using System;
using System.Collections.Generic;
using NorvoDor.B2B.Web.AliPay;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.B2B.Web.WxPayAPI;
using NorvoDor.B2B.DAL;
using NorvoDor.Utils;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.PayBase;
using NorvoDor.B2B.DAL.OrderBase;

namespace NorvoDor.B2B.Web.Business
{
    public class PayBusiness
    {
        /// <summary>
        /// Shared instance created on first use by GetInstance; the class keeps no other fields, so
        /// callers share this one object.
        /// </summary>
        static PayBusiness business = null;
        public static PayBusiness GetInstance()
        {
            // Created on the first call; later calls return the same object.
            if (business == null) business = new PayBusiness();
            return business;
        }

        /// <summary>
        /// 得到批量收款下单表
        /// </summary>
        /// <param name="OrderIDStr"></param>
        /// <returns></returns>
        public IHashObject GetPayOrderInfo(string OrderIDStr)
        {
            // The current user id is passed with every order id to GetOrderPayInfo.
            string UserID = AppUtils.UserInfo.UserID;
            // Null or empty input returns an error object with the message 数据错误 instead of
            // throwing.
            if (String.IsNullOrEmpty(OrderIDStr)) return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("数据错误", null);
            IHashObject returnObject = AppUtils.ReturnObject.GetReturnObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = PayData.GetInstance();
                // The bank account list is loaded once for the whole batch and returned next to
                // the orders.
                IHashObjectList accountlist = payData.GetBankAccountList(db);

                OrderData orderData = NorvoDor.B2B.DAL.OrderBase.OrderData.GetInstance();
                // OrderIDStr is a comma-separated list, e.g. "A1,A2" gives two lookups; a trailing
                // comma as in "A1," yields an empty last id that is still looked up.
                string[] orderidarray = OrderIDStr.Split(new char[] { ',' });
                if (orderidarray.Length <= 0) return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
               
                IHashObjectList orderlist = new HashObjectList();
                IHashObject result;
                foreach (var orderid in orderidarray)
                {
                    //得到【OrderForm_orderhead】表的值
                    result = orderData.GetOrderPayInfo(orderid, UserID, db);
                    // Stops at the first order whose lookup fails and returns that failure object
                    // as is, so the caller gets no partial order list.
                    if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(result))
                    {
                        return result;
                    }
                    // Only the data part of each successful lookup is kept, in the order of the
                    // input ids.
                    orderlist.Add(result.GetValue<IHashObject>("data"));
                }
                returnObject.Add("accountlist", accountlist);
                returnObject.Add("orderlist", orderlist);
                
            }//using
            return returnObject;
        }

        /// <summary>
        ///付款时上传凭证
        /// </summary>
        /// <param name="Files"></param>
        /// <returns></returns>
        public IHashObject FileUpload(IHashObject pageParams, System.Web.HttpFileCollectionBase Files)
        {
            IHashObject returnObject = AppUtils.ReturnObject.GetReturnObject();
            // The type parameter defaults to OtherImg and is passed to both SaveImage and
            // GetImage, so the stored file and the URL built for it use the same image type.
            ImageType type = (ImageType)pageParams.GetValue<int>("type", (int)ImageType.OtherImg);
            try
            {
                string cuid = AppUtils.GetCuid();
                // Only a single file is accepted: no file or more than one file sets returndata to
                // -1 with a message instead of throwing.
                if (Files.Count > 0)
                {
                    if (Files.Count > 1)
                    {
                        returnObject["returndata"] = -1;
                        returnObject["returnmessage"] = "请选择单个文件";
                    }
                    else
                    {
                        System.Web.HttpPostedFileBase file = Files[0];
                        // 10485760 bytes is 10 × 1024 × 1024, the 10 MB limit named in the
                        // message; a file of exactly that size still passes.
                        if (Files[0].ContentLength > 10485760)
                        {
                            returnObject["returndata"] = -1;
                            returnObject["returnmessage"] = "选择文件不能超过10MB";
                        }
                        else
                        {
                            IHashObject saveObject;
                            string imgUrl;
                            saveObject = UpLoadImgUtils.SaveImage(file, type);
                            // A failed save returns the save result directly, so the response has
                            // none of the image fields below.
                            if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(saveObject)) return saveObject;
                            // The stored file name, its URL and its file path are all returned so
                            // the page has both a display URL and the stored name.
                            returnObject.Add("imagename", saveObject.GetValue<string>("filename"));
                            imgUrl = UpLoadImgUtils.GetImage(saveObject.GetValue<string>("filename"), type);
                            returnObject.Add("imgurl", imgUrl);
                            returnObject.Add("filepath", saveObject.GetValue<string>("filepath"));
                        }
                    }

                }
                else
                {
                    returnObject["returndata"] = -1;
                    returnObject["returnmessage"] = "请选择文件";
                }
              return returnObject;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 保存收付款单
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        public IHashObject SavePayMentOrder(IHashObject par)
        {
            string UserID = AppUtils.UserInfo.UserID;
            // paymode decides the checks: Payment needs order ids, an account and a voucher image;
            // any other mode is treated as an online payment whose account is taken from
            // configuration.
            NorvoDor.Utils.EnumUtils.PayOrder_PayType paymode = (NorvoDor.Utils.EnumUtils.PayOrder_PayType)par.GetValue<int>("paymode");
            // payform defaults to Alipay when the page does not send it.
            NorvoDor.Utils.EnumUtils.PayOrder_PayForm payform = (NorvoDor.Utils.EnumUtils.PayOrder_PayForm)par.GetValue<int>("payform", (int)EnumUtils.PayOrder_PayForm.Alipay);
            string ogorderid = par.GetValue<string>("ogorderid");
            string accountid = par.GetValue<string>("accountid");
            string pzimg = par.GetValue<string>("pzimg");
            string img = par.GetValue<string>("img");
            string explain = par.GetValue<string>("explain");
            if (paymode == NorvoDor.Utils.EnumUtils.PayOrder_PayType.Payment)
            {
                if (string.IsNullOrEmpty(ogorderid) || string.IsNullOrEmpty(accountid) || string.IsNullOrEmpty(pzimg))
                    return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("数据错误", null);
            }else{//订单付款
                if (payform == NorvoDor.Utils.EnumUtils.PayOrder_PayForm.Alipay)
                {
                     // For online Alipay payments the configured Alipay account replaces any
                     // accountid sent by the page; a payform other than Alipay or WXPay keeps the
                     // page's value.
                     accountid = Config.JXCAccountid;
                }else if(payform == NorvoDor.Utils.EnumUtils.PayOrder_PayForm.WXPay)
                { accountid = WxPayConfig.JXCAccountid; }
            }

            IHashObject payorderinfo = new HashObject();
            payorderinfo.Add("userid", UserID);
            // paytype InOrder marks a payment against orders, while SavePayOrder_Advance saves the
            // same record shape with Notoutorder.
            payorderinfo.Add("paytype", NorvoDor.Utils.EnumUtils.PayOrder_OrderForm.InOrder);
            payorderinfo.Add("paymode", paymode);
            payorderinfo.Add("ogorderid", ogorderid);
            payorderinfo.Add("accountid", accountid);
            payorderinfo.Add("imgsrc", pzimg);
            payorderinfo.Add("img", img);
            payorderinfo.Add("explain", explain);
            // ogorderid holds records separated by ';', each a comma list whose fourth field is
            // the amount, e.g. "a,b,c,100.50;d,e,f,20" totals 120.50.
            string[] ogorderidarray = ogorderid.Split(new char[]{';'});
            decimal total = 0;
            foreach (var singleogorderid in ogorderidarray)
            {
                string[] singleogorder = singleogorderid.Split(new char[]{','});
                // Convert.ToDecimal throws on text that is not a number, and a record with fewer
                // than four fields throws IndexOutOfRangeException, so malformed input surfaces as
                // an exception rather than an error object.
                total += Convert.ToDecimal(singleogorder[3]);
            }
            // The saved total is the sum computed above, not read back from the orders.
            payorderinfo.Add("total", total);
            
            IHashObject returnObject;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                // The result object from SavePayOrder is returned unchanged.
                returnObject = payData.SavePayOrder(db, payorderinfo);
            }
            return returnObject;
        }
        /// <summary>
        /// 确认付款
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public IHashObject GetPayOrderByID(string orderid)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                IHashObject searchObject = new HashObject();
                searchObject.Add("orderid", orderid);
                // Unlike GetPayOrderDetailByID, this lookup sends userid "0" rather than the
                // current user's id.
                searchObject.Add("userid", "0");
                return payData.GetPayOrderByID(db, searchObject);
            }
        }
        public IHashObject GetPayOrderDetailByID(string orderid)
        {
            string UserID = AppUtils.UserInfo.UserID;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                IHashObject searchObject = new  HashObject();
                searchObject.Add("orderid", orderid);
                searchObject.Add("userid", UserID);
                // Here the lookup is restricted by the current user's id.
                return payData.GetPayOrderDetailByID(db, searchObject);
            }
        }
        public IHashObject PaySuccess(string orderid)
        {
            string UserID = AppUtils.UserInfo.UserID;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                IHashObject searchObject = new  HashObject();
                searchObject.Add("orderid", orderid);
                // The search sends userid "0" rather than the current user's id.
                searchObject.Add("userid", "0");
                // QueryOrderIsSuccess calls this after the WeChat query reports the trade as paid.
                return payData.PaySuccess(db, searchObject);
            }
        }
        /// <summary>
        /// Looks up the pay order for the current user, formats its paytotal with two decimals and
        /// builds the Alipay request page; the page HTML replaces the data field of the lookup
        /// result.
        /// </summary>
        public IHashObject BtnAlipay_Click(string orderid, string out_trade_no)
        {
            string UserID = AppUtils.UserInfo.UserID;
            IHashObject returnObject;
            string total_fee = "0";//付款金额必填。该笔订单的资金总额，单位为RMB-Yuan。取值范围为[0.01，100000000.00]，精确到小数点后两位。

            //商品数据
            string body = "管家婆服装付款单";
            string subject = "管家婆服装付款单";
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                IHashObject searchObject = new  HashObject();
                searchObject.Add("orderid", orderid);
                searchObject.Add("userid", UserID);
                returnObject = payData.GetPayOrderByID(db, searchObject);
                // A failed lookup throws with the lookup's message, whereas GetPayOrderInfo
                // returns its failure object.
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(returnObject)) throw new Exception(returnObject.GetValue<string>("returnmessage"));
                IHashObject resultObject = returnObject.GetValue<IHashObject>("data");
                // "#0.00" keeps two decimals and at least one integer digit, e.g. 5 becomes "5.00"
                // and 0.456 becomes "0.46".
                total_fee = resultObject.GetValue<decimal>("paytotal").ToString("#0.00");

            }

            //把请求参数打包成数组
            SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
            sParaTemp.Add("service", Config.service);
            sParaTemp.Add("partner", Config.partner);
            sParaTemp.Add("seller_id", Config.seller_id);
            sParaTemp.Add("_input_charset", Config.input_charset.ToLower());
            sParaTemp.Add("payment_type", Config.payment_type);
            sParaTemp.Add("notify_url", Config.notify_url);
            sParaTemp.Add("return_url", Config.return_url);
            sParaTemp.Add("anti_phishing_key", Config.anti_phishing_key);
            sParaTemp.Add("exter_invoke_ip", Config.exter_invoke_ip);
            //订单数据
            //商户订单号
            sParaTemp.Add("out_trade_no", out_trade_no);
            //商品名称
            sParaTemp.Add("subject", subject);
            //付款金额
            sParaTemp.Add("total_fee", total_fee);
            //订单描述
            sParaTemp.Add("body", body);
            // Builds the request page from these parameters, passing "get" as the method argument.
            string sHtmlText = Submit.BuildRequest(sParaTemp, "get", "确认");
            // The returned object is the lookup result, so it keeps the lookup's status fields
            // with data replaced by the HTML.
            returnObject["data"] = sHtmlText;
            return returnObject;
            
        }
         //获取确认付款页面数据(带分页)
        public IHashObjectList GetOrderListPagerData(IHashObject PageParams, int pagesize, ref IHashObject PageData)
        {
            // Null parameters give an empty list and leave PageData untouched; otherwise PageData
            // must not be null because it is written through its indexer.
            if (PageParams == null) return new HashObjectList();
            string p = "1";
            if (PageParams.ContainsKey("p") && !string.IsNullOrEmpty(PageParams.GetValue<string>("p", "")))
            {
                p = PageParams.GetValue<string>("p");
            }
            // A missing, empty, non-numeric or below-1 value of p falls back to page 1, e.g. "0"
            // and "abc" both give 1, and "3" gives 3.
            int pageindex = int.TryParse(p, out int parsed) && parsed >= 1 ? parsed : 1;
            IHashObject returnObject = this.GetOrderListPagerData(PageParams, pageindex, pagesize);

            // The page count comes from PagerUtils.CalculatePage with the sumindex row total
            // reported by the data layer, or 0 when that is absent.
            PageData["allpage"] = SysUtils.PagerUtils.CalculatePage(returnObject.GetValue<int>("sumindex", 0), pagesize);
           
            PageData["curpage"] = pageindex;
            // Returns the lstdata rows, or null when the result has none.
            return returnObject.GetValue<IHashObjectList>("lstdata", null);
        }
        private IHashObject GetOrderListPagerData(IHashObject Params, int pageindex, int pagesize)
        {
            
            IHashObject returnObject;
            // Turns a 1-based page into an inclusive row range: page 3 with pagesize 20 gives rows
            // 41 to 60.
            int startindex = (pageindex - 1) * pagesize + 1;
            int endindex = pageindex * pagesize;
            IHashObject obj = new HashObject();
            // orderstt defaults to -1, and search text and dates default to empty strings when the
            // page omits them.
            obj["orderstt"] = Params.GetValue<int>("orderstt",-1);
            obj["searchtext"] = Params.GetValue<string>("searchtext","");
            obj["startdate"] = Params.GetValue<string>("startdate", "");
            obj["enddate"] = Params.GetValue<string>("enddate", "");
            obj["startindex"] = startindex;
            obj["endindex"] = endindex;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {

                NorvoDor.B2B.DAL.PayBase.PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                returnObject = payData.GetOrderListPagerData(obj, db);
                
            }
            return returnObject;
        }



        //非标准付款 获取确认付款页面数据(带分页)
        public IHashObjectList PayOrder_OgOrderList_GetPageData(IHashObject PageParams, int pagesize, ref IHashObject PageData)
        {
            // Same paging rules as GetOrderListPagerData, but over the orders from
            // GetCanPayOgOrderListPagerData.
            if (PageParams == null) return new HashObjectList();
            string p = "1";
            if (PageParams.ContainsKey("p") && !string.IsNullOrEmpty(PageParams.GetValue<string>("p", "")))
            {
                p = PageParams.GetValue<string>("p");
            }
            int pageindex = int.TryParse(p, out int parsed) && parsed >= 1 ? parsed : 1;
            IHashObject returnObject = PayOrder_OgOrderList_GetPageData(PageParams, pageindex, pagesize);

            PageData["allpage"] = SysUtils.PagerUtils.CalculatePage(returnObject.GetValue<int>("sumindex", 0), pagesize);

            PageData["curpage"] = pageindex;
            return returnObject.GetValue<IHashObjectList>("lstdata", null);
        }
         private IHashObject PayOrder_OgOrderList_GetPageData(IHashObject Params, int pageindex, int pagesize)
        {
            
            IHashObject returnObject;
            // Same inclusive range as above, e.g. page 2 with pagesize 10 gives rows 11 to 20; no
            // orderstt filter is sent here.
            int startindex = (pageindex - 1) * pagesize + 1;
            int endindex = pageindex * pagesize;
            IHashObject obj = new HashObject();
            obj["searchtext"] = Params.GetValue<string>("searchtext","");
            obj["startdate"] = Params.GetValue<string>("startdate", "");
            obj["enddate"] = Params.GetValue<string>("enddate", "");
            obj["startindex"] = startindex;
            obj["endindex"] = endindex;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {

                NorvoDor.B2B.DAL.PayBase.PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                returnObject = payData.GetCanPayOgOrderListPagerData(obj, db);
                
            }
            return returnObject;
        }

        //收付款单列表 删除操作 
        public IHashObject PayOrder_Del(string orderid)
        {
            string UserID = AppUtils.UserInfo.UserID;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                IHashObject searchObject = new HashObject();
                searchObject.Add("orderid", orderid);
                // The delete is keyed by both the order id and the current user id.
                searchObject.Add("userid", UserID);
                return payData.PayOrder_Del(db, searchObject);
            }
        }
        
         /// <summary>
        /// 得到付款账户
        /// </summary>
        /// <returns></returns>
        public IHashObject GetPayOrder_Advance()
        {
            string UserID = AppUtils.UserInfo.UserID;
            IHashObject returnObject = AppUtils.ReturnObject.GetReturnObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = PayData.GetInstance();
                // Returns only the bank account list, the same list GetPayOrderInfo returns, with
                // no orders.
                IHashObjectList accountlist = payData.GetBankAccountList(db);
                returnObject.Add("accountlist", accountlist);
            }//using
            return returnObject;
        }
        
         /// <summary>
        /// 保存预收订单
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        public IHashObject SavePayOrder_Advance(IHashObject par)
        {
            string UserID = AppUtils.UserInfo.UserID;
            NorvoDor.Utils.EnumUtils.PayOrder_PayType paymode = (NorvoDor.Utils.EnumUtils.PayOrder_PayType)par.GetValue<int>("paymode");
            // Advance payments take the amount directly from total instead of summing order
            // records, and store no ogorderid.
            decimal total = par.GetValue<decimal>("total");
            string accountid = par.GetValue<string>("accountid");
            string pzimg = par.GetValue<string>("pzimg");
            string img = par.GetValue<string>("img");
            string explain = par.GetValue<string>("explain");
            NorvoDor.Utils.EnumUtils.PayOrder_PayForm payform = (NorvoDor.Utils.EnumUtils.PayOrder_PayForm)par.GetValue<int>("payform", (int)EnumUtils.PayOrder_PayForm.Alipay);
            if (paymode == NorvoDor.Utils.EnumUtils.PayOrder_PayType.Payment)
            {
                // Payment mode needs a positive total, an account and a voucher; online modes skip
                // these checks and save total as given.
                if (total <= 0 || string.IsNullOrEmpty(accountid) || string.IsNullOrEmpty(pzimg))
                    return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("数据错误", null);
            }else{//订单付款
                if (payform == NorvoDor.Utils.EnumUtils.PayOrder_PayForm.Alipay)
                {
                     // Same account override as in SavePayMentOrder: Alipay or WeChat
                     // configuration replaces the page's accountid.
                     accountid = Config.JXCAccountid;
                }else if(payform == NorvoDor.Utils.EnumUtils.PayOrder_PayForm.WXPay)
                { accountid = WxPayConfig.JXCAccountid; }
            }

            IHashObject payorderinfo = new HashObject();
            payorderinfo.Add("userid", UserID);
            // Notoutorder marks an advance payment not tied to orders, in contrast to InOrder in
            // SavePayMentOrder.
            payorderinfo.Add("paytype", NorvoDor.Utils.EnumUtils.PayOrder_OrderForm.Notoutorder);
            payorderinfo.Add("paymode", paymode);
            //总金额
            payorderinfo.Add("total", total);
            payorderinfo.Add("accountid", accountid);
            payorderinfo.Add("imgsrc", pzimg);
            payorderinfo.Add("img", img);
            payorderinfo.Add("explain", explain);
            IHashObject returnObject;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                returnObject = payData.SavePayOrder(db, payorderinfo);
            }
            return returnObject;
        }
        
         //获取配置 配置
        public IHashObject Get_AliConfig()
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
               
                // The data layer's configuration result is returned unchanged.
                return payData.Get_AliConfig(db);
            }
        }
        
        
        /// <summary>
        /// 得到微信付款信息
        /// </summary>
        /// <returns></returns>
        public IHashObject Get_WxConfig()
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();

                // The data layer's configuration result is returned unchanged.
                return payData.Get_WxConfig(db);
            }
        }

        /// <summary>
        /// 得到我的账户信息
        /// </summary>
        /// <returns></returns>
        public IHashObject GetUserPayInfo(){
            IHashObject returnObject;
            string userid = AppUtils.UserInfo.UserID;
            IHashObject parObj = new HashObject();
            // The account information is looked up by the current user's id only.
            parObj.Add("userid",userid);
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                PayData payData = NorvoDor.B2B.DAL.PayBase.PayData.GetInstance();
                returnObject = payData.GetUserPayInfo(db, parObj);
            }
            return returnObject;
        }

        /// <summary>
        /// 微信轮循检测是否付款
        /// </summary>
        /// <param name="pageParams"></param>
        /// <returns></returns>
        public IHashObject QueryOrderIsSuccess(IHashObject pageParams)
        {
            IHashObject result = AppUtils.ReturnObject.GetReturnObject();
            string out_trade_no = pageParams.GetValue<string>("out_trade_no");
            // The order id is the part of out_trade_no before the first '_', e.g. "1234_5" gives
            // "1234"; a value with no '_' is used whole.
            string orderid = out_trade_no.Split(new char[] { '_' })[0];

            if (QueryOrder(out_trade_no))//返回true为已经付款OK
            {
                PaySuccess(orderid);//以实现入库流程,入库失败会抛出异常，200就可以看到入库友好提示信息
                // Returns the plain success object; the result of PaySuccess is not inspected.
                return result;
            }
            else return NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject("查询订单付款未通过",null);
            
        }

        /// <summary>
        /// 调微信接口查询付款状态
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <returns></returns>
        private bool QueryOrder(string out_trade_no)
        {
            //创建查询请求
            WxPayData req = new WxPayData();
            req.SetValue("out_trade_no", out_trade_no);

            //提交订单查询请求给API，接收返回数据
            WxPayData result = WxPayApi.OrderQuery(req, 12);

            //查询成功并返回查询状态
            if (result.GetValue("return_code").ToString() == "SUCCESS"
                && result.GetValue("result_code").ToString() == "SUCCESS"
                && result.GetValue("trade_state").ToString() == "SUCCESS")
            {

                return true;
               
            }else{

                return false;
            }
        }

        
       
    }
}
