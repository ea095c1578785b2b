/*
 * Serves B2B ordering: it reads the goods and cart rows a user is about to order, turns cart,
 * buy-now and fast-order selections into orders, and reads payment info and paged SKU search
 * results. Every query runs as a stored procedure on a DbHelper that the caller passes in. Each
 * public method builds a result hash with the ReturnObject helpers, adds input and output
 * parameters right before each procedure call, and reads errorcode from the outputs. A negative
 * errorcode turns into returndata -1 with the procedure's errmessage. The cart and fast-order
 * conversions first stage every goods entry under one generated key, then run the batch order
 * procedure, and they manage the transaction only when the caller has not already opened one.
 */
using System;
using System.Linq;
using NorvoDor.Utils;
using AppUtils = NorvoDor.Utils.AppUtils;
using Delivery_Type = NorvoDor.Utils.EnumUtils.Delivery_Type;
using Carpa.Web.Script;
using System.Data;
using NorvoDor.B2B.DAL.GoodsBase;

namespace NorvoDor.B2B.DAL.OrderBase
{
    /// <summary>
    /// Holds no per-call state besides the shared instance, so all data flows through method
    /// parameters and the DbHelper passed in.
    /// </summary>
    public class OrderData
    {
        #region 单实例实现
        /// <summary>
        /// Created on the first GetInstance call and returned on every later call.
        /// </summary>
        private static OrderData data = null;
        public static OrderData GetInstance()
        {
            if (data == null) data = new OrderData();
            return data;
        }
        #endregion
        /// <summary>
        /// 获取购物车中选中的商品
        /// </summary>
        /// <param name="CartIDStr"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject GetSubCartGoods(string UserID, string CartIDStr, DbHelper _db)
        {
            // Starts as the empty-message result; it leaves with a data list only when the
            // procedure reports no error and yields at least one row.
            IHashObject ReturnObject = NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("", null);
            IHashObject Param = new HashObject();

            // CartIDStr goes to the procedure whole, together with the user id, so which cart rows
            // come back is decided there.
            _db.AddParameter("@IDStr ", CartIDStr);
            _db.AddParameter("@userid", UserID);


            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_GetListByIDStr", ref Param);
            // A negative errorcode wins over any rows returned; the default 0 applies when the
            // output is missing.
            if (Param != null && Param.GetValue<int>("errorcode", 0) < 0)
            {
                ReturnObject["returndata"] = -1;
                ReturnObject["returnmessage"] = Param["errmessage"];
                return ReturnObject;
            }
            // No rows counts as a failure and is reported with a fresh message result rather than
            // an empty list.
            if (dt != null && dt.Rows.Count > 0)
            {
                IHashObjectList Data = DataUtils.ConvertDataTableToHashObjectList(dt);
                ReturnObject.Add("data", Data);
            }
            else
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("数据获取失败！", null);
            }

            return ReturnObject;
        }

        /// <summary>
        /// 获取立即购买的商品
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="GoodsID"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject GetSubBuyGoods(string UserID, string GoodsID, DbHelper _db)
        {
            // Builds one goods hash in three steps: the detail row, then its main picture name,
            // then its SKU list; a negative errorcode at any step stops the chain and returns
            // returndata -1.
            IHashObject ReturnObject = NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("", null);
            IHashObject Param = new HashObject();
            IHashObject dataInfo;
            // Each of the three procedure calls below is preceded by its own set of input and
            // output parameters.
            _db.AddParameter("@ptypeid  ", GoodsID);
            _db.AddParameter("@userid", UserID);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");

            //查询单个商品详情
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetData", ref Param);
            if (Param != null && Param.GetValue<int>("errorcode", 0) < 0)
            {
                ReturnObject["returndata"] = -1;
                ReturnObject["returnmessage"] = Param["errmessage"];
                return ReturnObject;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first detail row is kept; it becomes the hash that the later steps
                // attach picname and sku to.
                dataInfo = DataUtils.ConvertDataTableToHashObjectList(dt)[0];
            }
            else
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("商品数据获取失败", null);
            }


            //查询商品的主图
            Param = new HashObject();
            _db.AddParameter("@ptypeid  ", GoodsID);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");

            dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetGoodsImgData", ref Param);
            if (Param != null && Param.GetValue<int>("errorcode", 0) < 0)
            {
                ReturnObject["returndata"] = -1;
                ReturnObject["returnmessage"] = Param["errmessage"];
                return ReturnObject;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                // Takes picname from the first image row.
                dataInfo["picname"] = DataUtils.ConvertDataTableToHashObjectList(dt)[0].GetValue<string>("picname");
            }
            else
            {
                // A goods item without images still succeeds, with an empty picname.
                dataInfo["picname"] = "";
            }

            Param = new HashObject();
            _db.AddParameter("@ptypeid  ", GoodsID);

            // This call also declares skuflag and skuname outputs, which this method does not
            // read.
            _db.AddOutputParameter("errorcode", 0);
            _db.AddOutputParameter("errmessage", "");
            _db.AddOutputParameter("skuflag", 0);
            _db.AddOutputParameter("skuname", "");

            dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetSKUByGoods", ref Param);
            IHashObjectList skuData;
            if (Param != null && Param.GetValue<int>("errorcode", 0) < 0)
            {
                ReturnObject["returndata"] = -1;
                ReturnObject["returnmessage"] = Param["errmessage"];
                return ReturnObject;
            }

            // Unlike the picture, the SKU list is required: no SKU rows fails the whole lookup
            // even though the detail row was found.
            if (dt != null && dt.Rows.Count > 0)
            {
                skuData = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            else
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("商品规格数据获取失败", null);
            }
            dataInfo["sku"] = skuData;

            // data holds the detail hash with picname and sku attached.
            ReturnObject.Add("data", dataInfo);
            return ReturnObject;
        }

        /// <summary>
        /// 执行存储过程获取商品详情。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="idstr"></param>
        /// <param name="db"></param>
        /// <param name="OgGoodsList"></param>
        /// <returns></returns>
        private IHashObject ExecuteProGetSubFastOrderGoods(string userID, string idstr, DbHelper db, IHashObjectList OgGoodsList)
        {
            // Appends rows to OgGoodsList, which the caller owns, and returns only a status; id
            // strings longer than 7999 characters are split and handled recursively, so each
            // procedure call gets at most 7999 characters.
            IHashObject ReturnObject = AppUtils.ReturnObject.GetReturnObject("", null);
            if (idstr.Length > 7999)
            {
                // Example: a 9000-character string is cut at 4500; if the last ';' in that half
                // sits at index 4490, idstrOne keeps the first 4491 characters and idstrTwo the
                // remaining 4509, so no id is split across the halves.
                string idstrOne = idstr.Substring(0, (idstr.Length) / 2);
                idstrOne = idstrOne.Contains(";") ? idstrOne.Substring(0, idstrOne.LastIndexOf(";") + 1) : idstrOne;
                string idstrTwo = idstr.Substring(idstrOne.Length);

                // Strips one trailing and one leading ';' from each half so neither half starts or
                // ends with an empty entry; idstrOne ends in ';' whenever it contained one, so its
                // trailing separator is always dropped here.
                idstrOne = (idstrOne.LastIndexOf(";") == (idstrOne.Length - 1)) ? idstrOne.Substring(0, idstrOne.Length - 1) : idstrOne;
                idstrOne = idstrOne.IndexOf(";") == 0 ? idstrOne.Substring(1) : idstrOne;
                idstrTwo = (idstrTwo.LastIndexOf(";") == (idstrTwo.Length - 1)) ? idstrTwo.Substring(0, idstrTwo.Length - 1) : idstrTwo;
                idstrTwo = idstrTwo.IndexOf(";") == 0 ? idstrTwo.Substring(1) : idstrTwo;
                // The halves run in order against the same list; a failure in the first skips the
                // second, and rows already appended stay in the list.
                ReturnObject = ExecuteProGetSubFastOrderGoods(userID, idstrOne, db, OgGoodsList);
                if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(ReturnObject)) return ReturnObject;
                ReturnObject = ExecuteProGetSubFastOrderGoods(userID, idstrTwo, db, OgGoodsList);
                if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(ReturnObject)) return ReturnObject;
                return ReturnObject;
            }
            else
            {

                IHashObject Param = new HashObject();
                db.AddParameter("@userid", userID);
                db.AddParameter("@idstr", idstr);

                db.AddOutputParameter("errorcode", "");
                db.AddOutputParameter("errmessage", "");

                //查询单个商品详情
                DataTable dt = db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetListByID", ref Param);
                // Each chunk's errorcode is checked on its own, so an error in any chunk ends the
                // recursion with returndata -1.
                if (Param != null && Param.GetValue<int>("errorcode", 0) < 0)
                {
                    ReturnObject["returndata"] = -1;
                    ReturnObject["returnmessage"] = Param["errmessage"];
                    return ReturnObject;
                }
                // A chunk that returns no rows fails the whole batch, even if other chunks found
                // goods.
                if (dt != null && dt.Rows.Count > 0)
                {
                    IHashObjectList dtList = DataUtils.ConvertDataTableToHashObjectList(dt);
                    foreach (var item in dtList)
                    {
                        // Rows are appended, not replaced, so chunks accumulate into one list in
                        // chunk order.
                        OgGoodsList.Add(item);
                    }
                }
                else
                {
                    return AppUtils.ReturnObject.GetReturnObject("数据获取失败！", null);
                }
                return ReturnObject;
            }
        }
        /// <summary>
        /// 批量获取商品详情
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="idstr"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObject GetSubFastOrderGoods(string userID, string idstr, DbHelper db)
        {
            // The helper fills this list; data is attached only when the helper succeeded and at
            // least one row was collected.
            IHashObjectList OgGoodsList = new HashObjectList();
            IHashObject ReturnObject = ExecuteProGetSubFastOrderGoods(userID, idstr, db, OgGoodsList);
            if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(ReturnObject)) return ReturnObject;
            else if (OgGoodsList.Count <= 0)
                return AppUtils.ReturnObject.GetReturnObject("数据获取失败", null);
            else
            {
                ReturnObject.Add("data", OgGoodsList);
                return ReturnObject;
            }
        }

        /// <summary>
        /// 将购物车商品转为订单
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="db"></param>
        /// <param name="ISDelCar">是否删除购物车</param>
        /// <returns></returns>
        public IHashObject CarToOrder(IHashObject Params, DbHelper db, bool ISDelCar = true)
        {
            IHashObject ReturnObject = AppUtils.ReturnObject.GetReturnObject("", null);

            // goodsstr is a ';'-separated list of entries, each comma-separated with the goods id
            // first and a quantity in the fourth field, as the cart update loop below parses it.
            string userid = Params.GetValue<string>("userid");
            string goodsstr = Params.GetValue<string>("goodsstr");
            decimal total = Params.GetValue<decimal>("total");
            string remark = Params.GetValue<string>("remark");
            string recid = Params.GetValue<string>("recid");
            Delivery_Type delivery = Params.GetValue<Delivery_Type>("delivery");

            // When the new Cuid string is longer than 18 characters, the voucher code keeps only
            // its last 18.
            string vchcode = Cuid.NewCuid().ToString();
            if (vchcode.Length > 18)
            {
                vchcode = vchcode.Substring(vchcode.Length - 18, 18);
            }

            // Records whether the caller already opened a transaction; this method begins, commits
            // and rolls back only a transaction it started itself, and leaves the caller's
            // transaction for the caller to finish.
            bool isbegin = db.HasBegunTransaction;

            // Key ties together the staged goods rows written below and the batch order procedure
            // that reads them by key.
            string Key = Cuid.NewCuid().ToString();
            string[] GoodsStrS;
            try
            {
                if (!isbegin) db.BeginTransaction();
                // Empty entries from doubled or trailing ';' are dropped; if nothing is left, the
                // owned transaction is rolled back and a failure is returned.
                GoodsStrS = goodsstr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (GoodsStrS.Length <= 0)
                {
                    if (!isbegin && db.HasBegunTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    return AppUtils.ReturnObject.GetReturnObject("没有可以提交的商品", null);
                }

                // Each entry is staged by a separate procedure call under the same key, so there
                // is one call per entry.
                foreach (var goods in GoodsStrS)
                {
                    db.AddParameter("@Key", Key);
                    db.AddParameter("@Data", goods);
                    db.ExecuteNonQueryProcedure("FZDealVarchar8000");
                }

                db.AddParameter("@userid", userid);
                db.AddParameter("@key ", Key);
                db.AddParameter("@total", total);
                db.AddParameter("@recid", recid);
                db.AddParameter("@deliverytype", (int)delivery);
                db.AddParameter("@remark", remark);
                db.AddParameter("@vchcode", vchcode);
                db.AddOutputParameter("orderid", "");
                db.AddOutputParameter("errorcode", "");
                db.AddOutputParameter("errmessage", "");
                //执行存储过程
                IHashObject param = db.ExecuteOutputParameterProcedure("pB2B_Order_BatchBuyToOrder");


                // On a negative errorcode the owned transaction is rolled back; inside a caller's
                // transaction nothing is undone here, and the caller must act on returndata -1.
                if (param != null && param.GetValue<int>("errorcode", 0) < 0)
                {
                    if (!isbegin && db.HasBegunTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    ReturnObject["returndata"] = -1;
                    ReturnObject["returnmessage"] = param["errmessage"];
                    return ReturnObject;
                }

                // The cart update runs in the same transaction as the order, so when this method
                // owns the transaction, an exception here rolls back the order too.
                if (ISDelCar)
                {
                    GoodsData goodsData = GoodsData.GetInstance();
                    string preGoodsId = "";
                    string preColSizeStr = "";
                    // Groups consecutive entries that share a goods id and calls
                    // BatchUpdateCartByGoods once per run, passing fields 1 and 2 of each entry
                    // plus a 0, joined by ';'. Entries with a quantity of 0 or less are left out,
                    // and a run with none left triggers no call. Example:
                    // A,c1,s1,2;A,c2,s2,0;B,c3,s3,1 gives one call for A with c1,s1,0 and one for
                    // B with c3,s3,0.
                    for (int forindex = 0; forindex < GoodsStrS.Length; forindex++)
                    {
                        string goods = GoodsStrS[forindex];
                        string[] goodsinfo = goods.Split(',');
                        string NextgoodsinfoId = goodsinfo[0];
                        // An entry with fewer than four fields or a non-numeric quantity throws;
                        // the catch turns that into a rollback of the owned transaction and a
                        // failure message.
                        decimal goodsnum = Convert.ToDecimal(goodsinfo[3]);
                        // Ids are compared trimmed, and only adjacent entries merge; the same id
                        // appearing again after another id starts a new run and a separate call.
                        if (preGoodsId.Trim().Equals(NextgoodsinfoId.Trim()))
                        {
                            if (goodsnum > 0)
                            {
                                preColSizeStr += (string.IsNullOrEmpty(preColSizeStr) ? "" : ";") + goodsinfo[1] + "," + goodsinfo[2] + "," + 0;
                            }
                            // The last entry flushes its own run here, because no later entry will
                            // trigger the flush.
                            if (forindex + 1 == GoodsStrS.Length && !string.IsNullOrEmpty(preColSizeStr))
                            {
                                goodsData.BatchUpdateCartByGoods(userid, NextgoodsinfoId, preColSizeStr, db);
                                preColSizeStr = "";
                            }
                        }
                        else
                        {
                            // A new id first flushes the previous run's pending string, then
                            // starts its own.
                            if (!string.IsNullOrEmpty(preColSizeStr))
                            {
                                goodsData.BatchUpdateCartByGoods(userid, preGoodsId, preColSizeStr, db);
                                preColSizeStr = "";
                            }
                            preGoodsId = NextgoodsinfoId;
                            if (goodsnum > 0)
                            {
                                preColSizeStr += (string.IsNullOrEmpty(preColSizeStr) ? "" : ";") + goodsinfo[1] + "," + goodsinfo[2] + "," + 0;
                            }
                            if (forindex + 1 == GoodsStrS.Length && !string.IsNullOrEmpty(preColSizeStr))
                            {
                                goodsData.BatchUpdateCartByGoods(userid, preGoodsId, preColSizeStr, db);
                                preColSizeStr = "";
                            }
                        }
                    }
                }
                // The commit happens only after the order and cart updates succeeded, and only for
                // a transaction started here.
                if (!isbegin && db.HasBegunTransaction)
                {
                    db.CommitTransaction();
                }
                string orderid = param.GetValue<string>("orderid");
                ReturnObject.Add("orderid", orderid);
                return ReturnObject;
            }
            catch (System.Exception ex)
            {
                // Exceptions are not rethrown; they become a failure result prefixed with the
                // submit-failed text, so callers using their own transaction must check the
                // result.
                if (!isbegin && db.HasBegunTransaction)
                {
                    db.RollbackTransaction();
                }
                return AppUtils.ReturnObject.GetReturnObject("提交订单失败：" + ex.Message, null);
            }
        }
        /// <summary>
        /// 立即购买转换为订单。
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject BuyToOrder(IHashObject Params, DbHelper _db)
        {
            // Places a single buy-now order in one procedure call; unlike the cart and fast-order
            // paths, it neither stages entries nor begins, commits or rolls back a transaction,
            // and it does not catch exceptions from the helper.
            IHashObject ReturnObject = AppUtils.ReturnObject.GetReturnObject("", null);

            string userid = Params.GetValue<string>("userid");
            string goodsid = Params.GetValue<string>("goodsid");
            // The colsizstr value from Params is sent to the procedure as @colsizeidstr.
            string colorsize = Params.GetValue<string>("colsizstr");
            decimal total = Params.GetValue<decimal>("total");
            string remark = Params.GetValue<string>("remark");
            string recID = Params.GetValue<string>("recid");
            Delivery_Type delivery = Params.GetValue<Delivery_Type>("delivery");

            // The voucher code follows the same 18-character tail rule as CarToOrder.
            string vchcode = Cuid.NewCuid().ToString();
            if (vchcode.Length > 18)
            {
                vchcode = vchcode.Substring(vchcode.Length - 18, 18);
            }

            _db.AddParameter("@userid", userid);
            _db.AddParameter("@ptypeid", goodsid);
            _db.AddParameter("@colsizeidstr", colorsize);
            _db.AddParameter("@total", total);
            _db.AddParameter("@recid", recID);
            _db.AddParameter("@deliverytype", (int)delivery);
            _db.AddParameter("@remark", remark);
            _db.AddParameter("@vchcode", vchcode);
            _db.AddOutputParameter("orderid", "");
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            //执行存储过程
            IHashObject param = _db.ExecuteOutputParameterProcedure("pB2B_Order_BuyToOrder");


            if (param != null && param.GetValue<int>("errorcode", 0) < 0)
            {
                ReturnObject["returndata"] = -1;
                ReturnObject["returnmessage"] = param["errmessage"];
                return ReturnObject;
            }

            string orderid = param.GetValue<string>("orderid");
            ReturnObject.Add("orderid", orderid);

            return ReturnObject;
        }

        /// <summary>
        /// 快速下单转换为订单。
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObject FastOrderToOrder(IHashObject Params, DbHelper db)
        {
            // Follows CarToOrder's staging, batch order call and transaction rules, but leaves the
            // cart untouched.
            IHashObject ReturnObject = AppUtils.ReturnObject.GetReturnObject("", null);

            string userid = Params.GetValue<string>("userid");
            string goodsstr = Params.GetValue<string>("goodsstr");
            decimal total = Params.GetValue<decimal>("total");
            string remark = Params.GetValue<string>("remark");
            string recid = Params.GetValue<string>("recid");
            Delivery_Type delivery = Params.GetValue<Delivery_Type>("delivery");

            string vchcode = Cuid.NewCuid().ToString();
            if (vchcode.Length > 18)
            {
                vchcode = vchcode.Substring(vchcode.Length - 18, 18);
            }

            bool isbegin = db.HasBegunTransaction;

            string Key = Cuid.NewCuid().ToString();
            string[] GoodsStrS;
            try
            {
                if (!isbegin) db.BeginTransaction();
                GoodsStrS = goodsstr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (GoodsStrS.Length <= 0)
                {
                    if (!isbegin && db.HasBegunTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    return AppUtils.ReturnObject.GetReturnObject("没有可以提交的商品", null);
                }

                foreach (var goods in GoodsStrS)
                {
                    db.AddParameter("@Key", Key);
                    db.AddParameter("@Data", goods);
                    db.ExecuteNonQueryProcedure("FZDealVarchar8000");
                }

                db.AddParameter("@userid", userid);
                db.AddParameter("@key", Key);
                db.AddParameter("@total", total);
                db.AddParameter("@recid", recid);
                db.AddParameter("@deliverytype", (int)delivery);
                db.AddParameter("@remark", remark);
                db.AddParameter("@vchcode", vchcode);
                db.AddOutputParameter("orderid", "");
                db.AddOutputParameter("errorcode", "");
                db.AddOutputParameter("errmessage", "");
                //执行存储过程
                IHashObject param = db.ExecuteOutputParameterProcedure("pB2B_Order_BatchBuyToOrder");


                if (param != null && param.GetValue<int>("errorcode", 0) < 0)
                {
                    if (!isbegin && db.HasBegunTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    ReturnObject["returndata"] = -1;
                    ReturnObject["returnmessage"] = param["errmessage"];
                    return ReturnObject;
                }

                if (!isbegin && db.HasBegunTransaction)
                {
                    db.CommitTransaction();
                }
                string orderid = param.GetValue<string>("orderid");
                ReturnObject.Add("orderid", orderid);
                return ReturnObject;
            }
            catch (System.Exception ex)
            {
                if (!isbegin && db.HasBegunTransaction)
                {
                    db.RollbackTransaction();
                }
                // Unlike CarToOrder, the failure result carries the bare exception message with no
                // prefix.
                return AppUtils.ReturnObject.GetReturnObject(ex.Message, null);
            }
        }
        /// <summary>
        /// 获取订单支付信息
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="userID"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObject GetOrderPayInfo(string orderid, string userID, DbHelper db)
        {
            // Returns only the first row of the payment lookup as data; no rows is a failure.
            IHashObject ReturnObject = AppUtils.ReturnObject.GetReturnObject("", null);
            IHashObject Param = new HashObject();
            db.AddParameter("@userid", userID);
            db.AddParameter("@orderid", orderid);

            db.AddOutputParameter("errorcode", "");
            db.AddOutputParameter("errmessage", "");

            DataTable dt = db.ExecuteProcedureAndOutputParameter("pB2B_PayOrder_GetPayBuOrderID", ref Param);
            if (Param != null && Param.GetValue<int>("errorcode", 0) < 0)
            {
                ReturnObject["returndata"] = -1;
                ReturnObject["returnmessage"] = Param["errmessage"];
                return ReturnObject;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                IHashObjectList dtObj = DataUtils.ConvertDataTableToHashObjectList(dt);
                ReturnObject.Add("data", dtObj[0]);
            }
            else
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("数据获取失败！", null);
            }
            return ReturnObject;
        }


        /// <summary>
        /// 获取明细级商品
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject GetGoodsSKUPagerData(IHashObject Params, DbHelper _db)
        {
            // A paged SKU search for the current user: the user id comes from AppUtils.UserInfo
            // rather than Params, and startindex and endindex default to 0 and 20 when absent.
            IHashObject ReturnObject = AppUtils.ReturnObject.GetReturnObject("", null);
            string searchtext = Params.GetValue<string>("searchtext", "");
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);
            string userid = AppUtils.UserInfo.UserID;
            try
            {

                IHashObjectList dataList = null;
                DataTable dt = null;
                IHashObject param = new HashObject();
                _db.AddParameter("userid", userid);
                _db.AddParameter("searchtext", searchtext);
                _db.AddParameter("startindex", startindex);
                _db.AddParameter("endindex", endindex);
                _db.AddOutputParameter("sumindex", "");

                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_GoodsSKU_GetBySearch", ref param);
                // No rows is not a failure here: lstdata stays null and the result keeps its
                // success state.
                if (dt != null && dt.Rows.Count > 0)
                {
                    dataList = DataUtils.ConvertDataTableToHashObjectList(dt);
                }
                ReturnObject["lstdata"] = dataList;
                // sumindex comes from the output parameter and falls back to 0 if it is missing.
                ReturnObject["sumindex"] = param.GetValue<int>("sumindex", 0);
            }
            catch (Exception)
            {
                // Any exception replaces the whole result with a fixed failure message and drops
                // the exception details.
                ReturnObject = AppUtils.ReturnObject.GetReturnObject("获取明细级商品失败", null);
            }
            return ReturnObject;
        }
    }
}
