/*
 * Turns cart, buy-now and fast-order selections into order confirmation data and then into saved
 * orders for the session user. It also offers a pay-info lookup and a paged goods SKU query.
 * GetSubmitOrder reads "Type" and a string payload, regroups it per goods id and hands it to
 * GetBuyGoodsObj or GetFastOrderGoodsObj, which both build goods objects with a color-to-size
 * "sku" tree, a quantity and a total. SubmitOrder passes the confirmed data, inside one database
 * transaction, to the matching OrderData conversion call and rolls back on a failed result or
 * exception. Each public method opens and disposes its own DbHelper and shares it with the helpers
 * it calls.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.OrderBase;
using NorvoDor.B2B.DAL.VipBase;
using NorvoDor.B2B.DAL.Base;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace NorvoDor.B2B.Web.Business
{
    public class OrderBusiness
    {
        /// <summary>
        /// Lazily created shared instance; the class keeps no state in instance fields, so one
        /// object can serve every caller.
        /// </summary>
        static OrderBusiness business = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on later calls.
        /// </summary>
        public static OrderBusiness GetInstance()
        {
            if (business == null) { business = new OrderBusiness(); }
            return business;
        }
        /// <summary>
        /// On success the result carries "userinfo" and, for types 0 to 3, a "goodslist"; any other
        /// type returns only the user info. Failures return an error object from ReturnObject
        /// instead.
        /// </summary>
        public IHashObject GetSubmitOrder(IHashObject Params)
        {
            int type = Params.GetValue<int>("Type");
            // The user id comes from the session, not from Params, so the id passed to the data
            // calls below is always the logged-in user's.
            string userID = AppUtils.UserInfo.UserID;
            if (string.IsNullOrEmpty(userID))//也表示是一种异常
            {
                return ReturnObject.GetInstance().GetReturnObject("数据错误", null);
            }
            // Starts as an empty success object; the sections below add keys to it.
            IHashObject jsonObj = NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("", null);
            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                UserCenterData udal = UserCenterData.GetInstance();
                // GetUserInfo wraps its payload in "objdata"; a failed result is returned
                // unchanged, and on success only the inner payload is stored as "userinfo".
                IHashObject userResultObject = udal.GetUserInfo(db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(userResultObject)) {
                    return userResultObject;
                }
                userResultObject = userResultObject.GetValue<IHashObject>("objdata");

                jsonObj.Add("userinfo", userResultObject);

                OrderData orderDal = OrderData.GetInstance();
                if (type == 0 || type == 3)
                {
                    #region 购物车数据整理 type=0 type=3---统一取得确认所需的数据
                    string datastr = Params.GetValue<string>("datastr", "");
                    //1.datastr是购物车发过来的，不能为空
                    if (string.IsNullOrEmpty(datastr))
                    {
                        return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
                    }

                    // Example: "G1,C1,S1,2;G1,C1,S2,3;G2,C2,S1,0" yields three segments. Every
                    // segment, including an empty one left by a trailing semicolon, needs at least
                    // four comma fields or the indexing below throws, and a non-numeric quantity
                    // makes Convert.ToDecimal throw; neither is caught in this method.
                    string[] objarr = datastr.Split(';'); //单色单码逻辑 objarr中存储的数组含义如下: "goodsID, colorID, sizeID, qty;"

                    IHashObjectList goodsList = new HashObjectList();//为确认下单准备。用于重新整理数据
                    IHashObject goodsIDobj = new HashObject();
                    //2.将数据串拆分成数据组
                    for (int i = 0; i < objarr.Length; i++)
                    {
                        string item = objarr[i];
                        string[] temparr = item.Split(',');
                        string goodsid = temparr[0];
                        // Segments with a zero or negative quantity are dropped before grouping.
                        decimal goodsqty = Convert.ToDecimal(temparr[3]);
                        if (goodsqty > 0)
                        {
                            // Builds one "colorID,sizeID,qty" list per trimmed goods id, joined
                            // with ";" in arrival order. For the example above goodsIDobj ends as
                            // { "G1": "C1,S1,2;C1,S2,3" }, and G2 is absent because its quantity
                            // is 0. Only the goods id is trimmed here; GetBuyGoodsObj trims the
                            // color and size ids.
                            string colsizStr = goodsIDobj.GetValue<string>(goodsid.Trim(), "");//判断是否已将该货号所需的所有 ColorID，SizeID和Qty一次性整理完毕
                            goodsIDobj[goodsid.Trim()] = colsizStr + (!string.IsNullOrEmpty(colsizStr) ? ";" : "") + temparr[1] + "," + temparr[2] + "," + goodsqty;
                        }
                    }//for
                    // One database lookup per distinct goods id rather than per segment; each
                    // returned object is added as it comes back.
                    foreach (string goodsID in goodsIDobj.Keys)
                    {
                        IHashObject resultObj = GetBuyGoodsObj(db, goodsID, goodsIDobj.GetValue<string>(goodsID), userID);
                        goodsList.Add(resultObj);
                    }
                    jsonObj.Add("goodslist", goodsList);
                    #endregion
                }
                else if (type == 1)
                {
                    #region type == 1 （立即购买）数据整理
                    string goodsID = Params.GetValue<string>("goodsid", "");
                    if (string.IsNullOrEmpty(goodsID))
                    {
                        return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
                    }
                    string dataStr = Params.GetValue<string>("datastr", "");
                    if (string.IsNullOrEmpty(dataStr))
                    {
                        return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
                    }
                    //购物车购物数据组织
                    IHashObjectList goodsList = new HashObjectList();
                    // Here datastr is already a "colorID,sizeID,qty;..." list for the single goods
                    // id, the same shape the cart branch hands to GetBuyGoodsObj.
                    IHashObject goodsobj = GetBuyGoodsObj(db, goodsID, dataStr, userID);
                    goodsList.Add(goodsobj);
                    jsonObj.Add("goodslist", goodsList);
                    #endregion
                }
                else if (type == 2)
                {
                    #region type == 2 （快速下单）数据整理
                    string fastIds = Params.GetValue<string>("datastr", "");
                    if (string.IsNullOrEmpty(fastIds))
                    {
                        return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
                    }
                    //数据组织
                    IHashObject fobject = GetFastOrderGoodsObj(db, fastIds, userID, orderDal);
                    if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(fobject))
                    {
                        return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
                    }
                    IHashObjectList goodsList = fobject.GetValue<IHashObjectList>("data");
                    jsonObj.Add("goodslist", goodsList);
                    #endregion
                }
            }

            return jsonObj;
        }

        /// <summary>
        /// Loads the user's fast-order rows for the given ids and collapses them into one goods
        /// object per "ptypeid". Returns a success object whose "data" is that list, or the data
        /// layer's error result unchanged.
        /// </summary>
        private IHashObject GetFastOrderGoodsObj(DbHelper db, string idstr, string userID, OrderData orderDal)
        {
            IHashObject result = AppUtils.ReturnObject.GetReturnObject("", null);
            if (string.IsNullOrEmpty(idstr))
            {
                return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
            }
            IHashObject okresult = orderDal.GetSubFastOrderGoods(userID, idstr, db);
            if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(okresult))
            {
                return okresult;
            }
            IHashObjectList datalist = okresult.GetValue<IHashObjectList>("data");
            IHashObjectList goodslist = new HashObjectList();
            // First pass: keeps only the first row seen for each ptypeid and copies its header
            // fields; later rows of the same goods are skipped here and used only in the second
            // pass.
            foreach (IHashObject item in datalist)
            {
                List<IHashObject> existsArr = goodslist.Where(c => c.GetValue<string>("ptypeid", "").Equals(item.GetValue<string>("ptypeid"))).ToList();
                if (existsArr != null && existsArr.Count > 0)
                {
                    continue;
                }
                IHashObject obj = new HashObject();
                obj["ptypeid"] = item["ptypeid"];
                obj["goodsname"] = item["goodsname"];
                obj["nowprice"] = item["nowprice"];
                obj["picname"] = item["picname"];
                obj["minqty"] = item["minqty"];
                goodslist.Add(obj);
            }
            // Second pass: gathers all rows of each goods again and builds the sku tree colorid ->
            // { colorname, sizeobj: sizeid -> { sizename, qty } }. Example: rows (P1, C1, S1, qty
            // 2, price 10) and (P1, C1, S2, qty 1, price 10) give qty 3, total 30 and one C1 entry
            // holding S1 and S2.
            foreach (IHashObject item in goodslist)
            {
                decimal qty = 0;
                decimal total = 0;
                List<IHashObject> existsArr = datalist.Where(c => c.GetValue<string>("ptypeid", "").Equals(item.GetValue<string>("ptypeid"))).ToList();
                if (existsArr == null || existsArr.Count == 0)
                {
                    continue;
                }
                IHashObject skuSelect = new HashObject();
                for (int i = 0; i < existsArr.Count; i++)
                {
                    IHashObject temp = existsArr[i];
                    string colorID = temp.GetValue<string>("colorid").Trim();
                    string sizeID = temp.GetValue<string>("sizeid").Trim();
                    decimal ctqty = temp.GetValue<decimal>("qty", 0);
                    // A color already present gets another size added to its sizeobj; a new color
                    // creates the color entry together with its first size.
                    if (skuSelect.Keys.Contains(colorID))
                    {
                        IHashObject cobj = skuSelect.GetValue<IHashObject>(colorID);
                        IHashObject sizeobj = cobj.GetValue<IHashObject>("sizeobj");
                        IHashObject sobj = new HashObject();
                        sobj.Add("sizename", temp.GetValue<string>("sizename").Trim());
                        sobj.Add("qty", ctqty);
                        sizeobj.Add(sizeID, sobj);
                    }
                    else
                    {
                        IHashObject cobj = new HashObject();
                        cobj.Add("colorname", temp.GetValue<string>("colorname").Trim());
                        IHashObject sobj = new HashObject();
                        sobj.Add("sizename", temp.GetValue<string>("sizename").Trim());
                        sobj.Add("qty", ctqty);
                        IHashObject sizeobj = new HashObject();
                        sizeobj.Add(sizeID, sobj);
                        cobj.Add("sizeobj", sizeobj);
                        skuSelect.Add(colorID, cobj);
                    }
                    qty += ctqty;
                    // The total sums each row's own nowprice times qty, so rows of one goods with
                    // different prices are priced separately, unlike GetBuyGoodsObj, which
                    // multiplies by a single price.
                    total += temp.GetValue<decimal>("nowprice", 0) * temp.GetValue<decimal>("qty", 0);
                }
                item["qty"] = qty;
                item["total"] = total;
                item["sku"] = skuSelect;
            }
            result.Add("data", goodslist);
            return result;
        }

        /// <summary>
        /// Builds one goods object for goodsid from a "colorID,sizeID,qty;..." string. Header
        /// fields come from the database; the sku tree and quantity come only from requested pairs
        /// that match a SKU of that goods. An empty id or a failed lookup returns an error object
        /// in place of a goods object.
        /// </summary>
        private IHashObject GetBuyGoodsObj(DbHelper db, string goodsid, string colsizStr, string userID)
        {
            if (string.IsNullOrEmpty(goodsid))
            {
                return AppUtils.ReturnObject.GetReturnObject("数据错误", null);
            }
            // Each segment needs at least three comma fields and a numeric third field, or the
            // parsing below throws.
            string[] objcolor = colsizStr.Split(';');
            //购物车购物数据组织
            OrderData orderDal = OrderData.GetInstance();
            IHashObject goodsResult = orderDal.GetSubBuyGoods(userID, goodsid, db);
            if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(goodsResult))
            {
                return goodsResult;
            }
            // Unwraps the "data" payload, whose "sku" list holds the color/size combinations of
            // the goods.
            goodsResult = goodsResult.GetValue<IHashObject>("data");
            IHashObjectList goodsSKU = goodsResult.GetValue<IHashObjectList>("sku");
            IHashObject goodsobj = new HashObject();
            goodsobj["ptypeid"] = goodsResult["ptypeid"];
            goodsobj["goodsname"] = goodsResult["goodsname"];
            goodsobj["nowprice"] = goodsResult["nowprice"];
            goodsobj["picname"] = goodsResult["picname"];
            goodsobj["minqty"] = goodsResult["minqty"];

            decimal totalqty = 0;
            IHashObject skuSelect = new HashObject();
            // Example: colsizStr "C1,S1,2;C1,S2,3" with both pairs present in the SKU list gives
            // qty 5, and with nowprice 10 a total of 50.
            foreach (string colsizItem in objcolor)
            {
               
                string[] colsizArr = colsizItem.Split(',');
                string colorID = colsizArr[0].Trim(); //购物车数据中colorID
                string sizeID = colsizArr[1].Trim(); //购物车数据中SizeID
                decimal sqty = Convert.ToDecimal(colsizArr[2]); //购物车数据中Qty

                // Linear scan for each requested pair; a pair with no matching SKU is skipped and
                // adds nothing to qty or total.
                foreach (IHashObject sitem in goodsSKU)            //将购物车商品与取得的SKU进行比对，直到找出匹配项为止
                {
                    string colorItemID = sitem.GetValue<string>("colorid").Trim();   //SKU中colorID
                    string sizeItemID = sitem.GetValue<string>("sizeid").Trim();     //SKU中SizeID
                    if (colorItemID.Equals(colorID) && sizeItemID.Equals(sizeID))    //购物车colorID和SizeID都与SKU匹配
                    {                                                                //根据匹配情况进一步整理购物车数据
                        if (skuSelect.Keys.Contains(colorItemID))
                        {
                            IHashObject cobj = skuSelect.GetValue<IHashObject>(colorItemID);
                            IHashObject sizeobj = cobj.GetValue<IHashObject>("sizeobj");
                            IHashObject sobj = new HashObject();
                            sobj.Add("sizename", sitem.GetValue<string>("sizename").Trim());
                            sobj.Add("qty", sqty);
                            sizeobj.Add(sizeItemID, sobj);
                        }
                        else
                        {
                            IHashObject cobj = new HashObject();
                            cobj.Add("colorname", sitem.GetValue<string>("colorname").Trim());
                            IHashObject sobj = new HashObject();
                            sobj.Add("sizename", sitem.GetValue<string>("sizename").Trim());
                            sobj.Add("qty", sqty);
                            IHashObject sizeobj = new HashObject();
                            sizeobj.Add(sizeItemID, sobj);
                            cobj.Add("sizeobj", sizeobj);
                            skuSelect.Add(colorItemID, cobj);
                        }
                        totalqty += sqty;
                        // Stops at the first matching SKU, so a requested pair is counted once
                        // even if the SKU list repeats it.
                        break;
                    }
                }
            }
            goodsobj["qty"] = totalqty;
            // Uses the single goods-level nowprice for the whole quantity.
            goodsobj["total"] = totalqty * goodsResult.GetValue<decimal>("nowprice");
            goodsobj["sku"] = skuSelect;
            return goodsobj;
        }

        /// <summary>
        /// Persists the confirmed order in one transaction and returns the data layer's result or
        /// an error object. The registration check runs before the transaction opens, so its
        /// failure returns without a rollback; from BeginTransaction on, each failing path rolls
        /// back before returning, and only a successful branch reaches the commit.
        /// </summary>
        public IHashObject SubmitOrder(IHashObject Params)
        {
            #region 订单数据处理 1.订单表 2.订单优惠表 3.订单详细表
            IHashObject result = AppUtils.ReturnObject.GetReturnObject("", null);
            string userID = AppUtils.UserInfo.UserID;
            int type = Params.GetValue<int>("type");
            // A missing "total" converts to 0; a non-numeric one throws here, before the try
            // block, so it is not logged or caught in this method.
            decimal totalData = Convert.ToDecimal(Params.GetValue<string>("total"));
            // The integer is cast to Delivery_Type without a range check and passed on unchanged.
            NorvoDor.Utils.EnumUtils.Delivery_Type conType = (NorvoDor.Utils.EnumUtils.Delivery_Type)Params.GetValue<int>("delivery");
            string recid = Params.GetValue<string>("recid");
            if (string.IsNullOrEmpty(userID))
            {
                return ReturnObject.GetInstance().GetReturnObject("数据错误", null);
            }
            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                try
                {
                    // result is reused: a type outside 0 to 4 matches no branch, reaches the
                    // commit with no order call made, and returns this check's result.
                    result = CommentData.GetInstance().CheckRegCode(db);
                    if(!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(result))
                    {
                        return result;
                    }
                    db.BeginTransaction();
                    OrderData dal = OrderData.GetInstance();
                    string remark = Params.GetValue<string>("remark", "");
                    // Cart-style types share CarToOrder; only type 0 passes true as its third
                    // argument.
                    if (type == 0 || type == 3 || type == 4 || type == 1)//购物车数据处理
                    {
                        string datastr = Params.GetValue<string>("idstr", "");
                        if (string.IsNullOrEmpty(datastr))
                        {
                            db.RollbackTransaction();
                            return ReturnObject.GetInstance().GetReturnObject("数据错误", null);
                        }
                        IHashObject carObj = new HashObject();
                        carObj.Add("userid", userID);
                        carObj.Add("goodsstr", datastr);
                        carObj.Add("total", totalData);
                        carObj.Add("remark", remark);
                        carObj.Add("recid", recid);
                        carObj.Add("delivery", conType);
                        result = dal.CarToOrder(carObj, db, type == 0);
                        if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(result))
                        {
                            db.RollbackTransaction();
                            return result;
                        }

                    }
                    else if (type == 1)//立即购买
                    {
                        string goodsid = Params.GetValue<string>("theid", "");
                        if (string.IsNullOrEmpty(goodsid))
                        {
                            db.RollbackTransaction();
                            return ReturnObject.GetInstance().GetReturnObject("数据错误", null);
                        }
                        string datastr = Params.GetValue<string>("idstr", "");
                        if (string.IsNullOrEmpty(datastr))
                        {
                            db.RollbackTransaction();
                            return ReturnObject.GetInstance().GetReturnObject("数据错误", null);
                        }
                        IHashObject carObj = new HashObject();
                        carObj.Add("userid", userID);
                        carObj.Add("goodsid", goodsid);
                        carObj.Add("colsizstr", datastr);
                        carObj.Add("total", totalData);
                        carObj.Add("remark", remark);
                        carObj.Add("recid", recid);
                        carObj.Add("delivery", conType);
                        result = dal.BuyToOrder(carObj, db);
                        if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(result))
                        {
                            db.RollbackTransaction();
                            return result;
                        }
                    }
                    else if (type == 2)//快速下单过来的意思
                    {
                        string datastr = Params.GetValue<string>("idstr", "");
                        if (string.IsNullOrEmpty(datastr))
                        {
                            db.RollbackTransaction();
                            return ReturnObject.GetInstance().GetReturnObject("数据错误", null);
                        }
                        IHashObject fastObj = new HashObject();
                        fastObj.Add("userid", userID);
                        fastObj.Add("goodsstr", datastr);
                        fastObj.Add("total", totalData);
                        fastObj.Add("remark", remark);
                        fastObj.Add("recid", recid);
                        fastObj.Add("delivery", conType);
                        result = dal.FastOrderToOrder(fastObj, db);
                        if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(result))
                        {
                            db.RollbackTransaction();
                            return result;
                        }
                    }


                    // The commit runs only after the matched branch's data call reported success.
                    db.CommitTransaction();
                }
                catch (Exception e)
                {
                    // The exception message is logged through LogUtils and the transaction rolled
                    // back; the caller gets only a generic failure message.
                    LogUtils.LogToTxt(string.Format("订单提交失败原因：{0}", e.Message));
                    db.RollbackTransaction();
                    return ReturnObject.GetInstance().GetReturnObject("订单提交失败", null);
                }
            }

            #endregion

            // On success this is the object returned by the order conversion call.
            return result;
        }
        /// <summary>
        /// Returns the pay info for order id as OrderData reports it, looked up together with the
        /// session user id.
        /// </summary>
        public IHashObject SubmitOrderSuccess(string id)
        {
            string userID = AppUtils.UserInfo.UserID;
            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                OrderData dal = OrderData.GetInstance();
                return dal.GetOrderPayInfo(id, userID, db);
            }
        }

        /// <summary>
        /// Resolves the requested page from "p", fetches that page of rows and writes "allpage" and
        /// "curpage" into PageData, which must already be a non-null object. Returns the "lstdata"
        /// list, or null if the data layer gave none; a null PageParams returns an empty list
        /// without touching PageData.
        /// </summary>
        public IHashObjectList GetGoodsSKUPagerData(IHashObject PageParams, int pagesize, ref IHashObject PageData)
        {
            if (PageParams == null) { return new HashObjectList(); }

            #region 参数处理
            string nowPage = "1";
            if (PageParams.ContainsKey("p") && !string.IsNullOrEmpty(PageParams.GetValue<string>("p", "")))//分页判定
            {
                nowPage = PageParams.GetValue<string>("p");
            }
            // A missing, non-numeric or below-1 page falls back to 1; pages past the last are not
            // clamped here.
            int curPage = int.TryParse(nowPage, out int parsed) && parsed >= 1 ? parsed : 1;
            #endregion

            IHashObject tempData = GetGoodsSKUPagerData(PageParams, curPage, pagesize);
            // "sumindex" is the total row count from the data layer; with 45 rows and pagesize 20,
            // allpage is 3.
            PageData["allpage"] = PagerUtils.CalculatePage(tempData.GetValue<int>("sumindex", 0), pagesize);//总页数
            PageData["curpage"] = curPage;//当前页数
            return tempData.GetValue<IHashObjectList>("lstdata", null);
        }
        /// <summary>
        /// Turns a 1-based page number into an inclusive row range and queries it together with the
        /// search text and date filters, using its own DbHelper.
        /// </summary>
        private IHashObject GetGoodsSKUPagerData(IHashObject Params, int pageindex, int pagesize)
        {
            IHashObject result;
            // Example: page 3 with pagesize 20 gives rows 41 to 60.
            int startIndex = ((pageindex - 1) * pagesize) + 1;//确定起始索引
            int endIndex = pageindex * pagesize;//确定结束索引
            #region 参数处理
            IHashObject queryParams = new HashObject();
            queryParams["searchtext"] = Params.GetValue<string>("searchtext", "");
            queryParams["startdate"] = Params.GetValue<string>("startdate", "");
            queryParams["enddate"] = Params.GetValue<string>("enddate", "");
            queryParams["startindex"] = startIndex;
            queryParams["endindex"] = endIndex;
            #endregion
            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                OrderData dal = OrderData.GetInstance();
                result = dal.GetGoodsSKUPagerData(queryParams, db);
            }
            return result;
        }
    }
}
