/*
 * Reads goods, image and SKU data, and adds, updates and deletes shopping-cart rows, by calling
 * stored procedures through a DbHelper that the caller supplies. Each procedure call registers its
 * input parameters plus errorcode and errmessage outputs. A negative errorcode becomes a result
 * with returndata -1 and the procedure's message. The public cart methods open a transaction only
 * when _db has none, run a private worker, then commit or roll back based on the worker's result.
 * Workers split a delimited payload longer than 7999 characters into halves and recurse, so one
 * change can become several procedure calls inside the same transaction.
 */
using System;
using System.Linq;
using Carpa.Web.Script;
using System.Data;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.GoodsBase
{
    public class GoodsData
    {
        /// <summary>
        /// Shared instance, created lazily by GetInstance. The class keeps no other state, so each
        /// call depends only on its arguments and the DbHelper passed in.
        /// </summary>
        private static GoodsData data = null;

        /// <summary>
        /// 得到实例
        /// </summary>
        /// <returns></returns>
        public static GoodsData GetInstance()
        {
            if (data == null) data = new GoodsData();
            return data;
        }

        #region 获取商品数据
        /// <summary>
        /// 获取商品主表信息
        /// </summary>
        /// <returns></returns>
        public IHashObject GetGoodsData(string goodsid, string userID, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            IHashObject out_objects = new HashObject();

            _db.AddParameter("@ptypeid", goodsid);
            _db.AddParameter("@userid ", userID);
            // errorcode and errmessage come back through out_objects. Because GetValue is given
            // the default 0, a missing errorcode counts as success.
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetData", ref out_objects);
            if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
            {
                retobject["returndata"] = -1;
                retobject["returnmessage"] = out_objects["errmessage"];
                return retobject;
            }

            if (dt != null && dt.Rows.Count > 0)
            {
                IHashObjectList list = dt.ConvertDataTableToHashObjectList();
                // Only the first row is kept under "data". If the procedure returns several rows
                // for one goods id, the result still holds a single record.
                retobject.Add("data", list[0]);
            }
            else
            {
                // An empty result is reported as a failure with a message. The image queries below
                // instead succeed with an empty list.
                return ReturnObject.GetInstance().GetReturnObject("数据获取失败！");
            }
            return retobject;
        }

        /// <summary>
        /// 获取图片数据
        /// </summary>
        /// <returns></returns>
        private IHashObject GetImg_Goods(string goodsid,string procName, DbHelper _db)
        {
            // Shared by GetGoodsImg and GetGoodsDetailImg, which differ only in the procedure name
            // they pass in.
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            IHashObject out_objects = new HashObject();

            _db.AddParameter("@ptypeid", goodsid);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter(procName, ref out_objects);
            if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
            {
                retobject["returndata"] = -1;
                retobject["returnmessage"] = out_objects["errmessage"];
                return retobject;
            }
            // Starts as an empty list, so "data" is present on every successful return even when
            // the procedure gives no rows.
            IHashObjectList list = new HashObjectList();
            if (dt != null && dt.Rows.Count > 0)
            {
                list = dt.ConvertDataTableToHashObjectList();
            }
            retobject.Add("data", list);
            return retobject;

        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <returns></returns>
        public IHashObject GetGoodsImg(string goodsid, DbHelper _db)
        {
            return GetImg_Goods(goodsid, "pB2B_Goods_GetGoodsImgData", _db);
        }

        /// <summary>
        /// 获取商品详细图片列表
        /// </summary>
        /// <param name="goodsid"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject GetGoodsDetailImg(string goodsid, DbHelper _db)
        {
            return GetImg_Goods(goodsid, "pB2B_Goods_GetGoodsDetailImgData", _db);

        }
        #endregion
        #region 购物车

        /// <summary>
        /// 添加购物车
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="goodsid"></param>
        /// <param name="datastr"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject BatchAddCart(string userid, string goodsid, string datastr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            // Records whether the caller already opened a transaction. Only a transaction started
            // here is committed or rolled back here. A call made inside an outer transaction
            // leaves that decision to the outer caller.
            bool begunTran = _db.HasBegunTransaction;
            try
            {
                if (!begunTran) _db.BeginTransaction();
                retobject = ExecuteProBatchAddCart(userid, goodsid, datastr, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                }
                else
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back a transaction started here. It is returned as a generic
                // failure message rather than rethrown, and the exception detail is not kept.
                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                retobject = ReturnObject.GetInstance().GetReturnObject("购物车添加失败");
            }
            return retobject;
        }

        /// <summary>
        /// 批量增加购物车
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="datastr"></param>
        /// <param name="_db"></param>
        private IHashObject ExecuteProBatchAddCart(string userid, string goodsid, string datastr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            // Payloads of up to 7999 characters go to the procedure in one call. Longer ones are
            // cut at an entry boundary, and each half is handled recursively, so a half still over
            // the limit is split again.
            if (datastr.Length > 7999)
            {
                string firstHalf = datastr.Substring(0, datastr.Length / 2);
                // Moves the cut back to just after the last ';' in the first half. Example: an
                // 8010-character payload whose last ';' within its first 4005 characters is at
                // index 3990 gives a 3991-character firstHalf ending in ';'. secondHalf then
                // starts at index 3991.
                firstHalf = firstHalf.Contains(";") ? firstHalf.Substring(0, firstHalf.LastIndexOf(";") + 1) : firstHalf;
                string secondHalf = datastr.Substring(firstHalf.Length);
                // Drops one trailing or leading ';' from each half, so neither half begins or ends
                // with an empty entry. In the example above, firstHalf shrinks to 3990 characters.
                firstHalf = firstHalf.LastIndexOf(";") == firstHalf.Length - 1 ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;
                firstHalf = firstHalf.IndexOf(";") == 0 ? firstHalf.Substring(1) : firstHalf;
                secondHalf = secondHalf.LastIndexOf(";") == secondHalf.Length - 1 ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;
                secondHalf = secondHalf.IndexOf(";") == 0 ? secondHalf.Substring(1) : secondHalf;
                // The second half runs only if the first succeeded. Both halves run on the same
                // _db, so a rollback by the transaction owner undoes both halves together.
                retobject = ExecuteProBatchAddCart(userid, goodsid, firstHalf, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject)) return retobject;
                retobject = ExecuteProBatchAddCart(userid, goodsid, secondHalf, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject)) return retobject;
                return retobject;
            }
            else
            {
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@ptypeid", goodsid);
                _db.AddParameter("@colsizeidstr ", datastr);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Executes pB2B_Car_BatchUpdateData for this chunk. Only the output parameters are
                // read back; no rows are expected.
                IHashObject out_objects = _db.ExecuteOutputParameterProcedure("pB2B_Car_BatchUpdateData");
                if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
                {
                    retobject["returndata"] = -1;
                    retobject["returnmessage"] = out_objects["errmessage"];
                    return retobject;
                }
                return retobject;
            }
        }

        /// <summary>
        /// 批量修改购物车
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="goodsid"></param>
        /// <param name="colsizeidstr"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject BatchUpdateCartByGoods(string userID, string goodsid, string colsizeidstr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            // Same transaction ownership rule as BatchAddCart, but with the worker that calls
            // pB2B_Car_BatchUpdateQty for a single goods id.
            bool begunTran = _db.HasBegunTransaction;
            try
            {
                if (!begunTran) _db.BeginTransaction();
                retobject = ExecuteProBatchUpdateCart(userID, goodsid, colsizeidstr, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                }
                else
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                retobject = ReturnObject.GetInstance().GetReturnObject("购物车修改失败");
            }
            return retobject;
        }

        /// <summary>
        /// 批量修改购物车
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="datastr"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject BatchUpdateCart(string userID, string datastr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            bool begunTran = _db.HasBegunTransaction;
            try
            {
                if (!begunTran) _db.BeginTransaction();
                // Each ';'-separated entry is split on ','. Field 0 is the goods id, fields 1 and
                // 2 are passed on unchanged, and field 3 is the quantity. An entry with fewer than
                // four fields, or a non-numeric quantity, throws. The catch block then rolls back
                // and returns a generic message.
                string[] str = datastr.Split(';');
                // preId and preStr hold the goods id of the current run and its accumulated
                // entries. Each run of consecutive entries with the same id is sent in one worker
                // call.
                string preId = "";
                string preStr = "";
                for (int i = 0; i < str.Length; i++)
                {
                    string temp = str[i];
                    string[] arr = temp.Split(',');
                    string goodsId = arr[0];
                    decimal qty = Convert.ToDecimal(arr[3]);
                    // Only consecutive entries are grouped. An id that reappears after a different
                    // id starts a new run and causes a separate call.
                    if (preId.Trim().Equals(goodsId.Trim()))
                    {

                        // The grouped payload drops the goods id and keeps colorid,sizeid,qty per
                        // entry, joined by ";". The qty is re-rendered by decimal.ToString with
                        // the current culture.
                        preStr = preStr + (preStr != "" ? ";" : "") + arr[1] + "," + arr[2] + "," + qty;
                        //如果为最后一个，并且pre_str不为空，则执行
                        if (i + 1 == str.Length && !string.IsNullOrEmpty(preStr))
                        {
                            retobject = ExecuteProBatchUpdateCart(userID, goodsId, preStr, _db);
                            if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                            {
                                // A failed run returns immediately. Earlier successful runs are
                                // undone here only when this method owns the transaction.
                                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                                return retobject;
                            }
                            preStr = "";
                        }
                    }
                    else
                    {
                        //如果pre_str不为空，先执行提交，开始下一个商品
                        if (!string.IsNullOrEmpty(preStr))
                        {
                            // Flushes the previous run under its own id, preId, before the new id
                            // takes over.
                            retobject = ExecuteProBatchUpdateCart(userID, preId, preStr, _db);
                            if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                            {
                                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                                return retobject;
                            }
                            preStr = "";
                        }

                        // Example: "G1,c1,s1,2;G1,c2,s1,3;G2,c1,s2,1" sends G1 with
                        // "c1,s1,2;c2,s1,3" when G2 is reached. It then sends G2 with "c1,s2,1" at
                        // the last entry.
                        preId = goodsId;
                        preStr = preStr + (preStr != "" ? ";" : "") + arr[1] + "," + arr[2] + "," + qty;
                        //如果为最后一个，并且pre_str不为空，则执行
                        if (i + 1 == str.Length && !string.IsNullOrEmpty(preStr))
                        {
                            retobject = ExecuteProBatchUpdateCart(userID, preId, preStr, _db);
                            if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                            {
                                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                                return retobject;
                            }
                            preStr = "";
                        }
                    }
                }


                // retobject now holds the result of the last worker call, which succeeded because
                // every failure returned earlier. This check decides the commit.
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                }
                else
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                retobject = ReturnObject.GetInstance().GetReturnObject("购物车修改失败");
            }
            return retobject;
        }

        /// <summary>
        /// 更改购物车数量
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="goodsid"></param>
        /// <param name="colsizeidstr"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        private IHashObject ExecuteProBatchUpdateCart(string userid, string goodsid, string colsizeidstr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            // Applies the same 7999-character halving on ';' boundaries as the add worker, then
            // calls pB2B_Car_BatchUpdateQty once per chunk.
            if (colsizeidstr.Length > 7999)
            {
                string firstHalf = colsizeidstr.Substring(0, colsizeidstr.Length / 2);
                firstHalf = firstHalf.Contains(";") ? firstHalf.Substring(0, firstHalf.LastIndexOf(";") + 1) : firstHalf;
                string secondHalf = colsizeidstr.Substring(firstHalf.Length);
                firstHalf = firstHalf.LastIndexOf(";") == firstHalf.Length - 1 ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;
                firstHalf = firstHalf.IndexOf(";") == 0 ? firstHalf.Substring(1) : firstHalf;
                secondHalf = secondHalf.LastIndexOf(";") == secondHalf.Length - 1 ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;
                secondHalf = secondHalf.IndexOf(";") == 0 ? secondHalf.Substring(1) : secondHalf;
                retobject = ExecuteProBatchUpdateCart(userid, goodsid, firstHalf, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject)) return retobject;
                retobject = ExecuteProBatchUpdateCart(userid, goodsid, secondHalf, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject)) return retobject;
                return retobject;
            }
            else
            {
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@ptypeid", goodsid);
                _db.AddParameter("@colsizeidstr ", colsizeidstr);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Executes the quantity update for this chunk. As with the other workers, success
                // is simply the absence of a negative errorcode.
                IHashObject out_objects = _db.ExecuteOutputParameterProcedure("pB2B_Car_BatchUpdateQty");
                if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
                {
                    retobject["returndata"] = -1;
                    retobject["returnmessage"] = out_objects["errmessage"];
                    return retobject;
                }
                return retobject;
            }
        }
        /// <summary>
        /// 获取购物车信息
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObjectList GetCartInfo(string userid, DbHelper _db)
        {
            IHashObjectList list = new HashObjectList();
            IHashObject out_objects = new HashObject();
            _db.AddParameter("@userid ", userid);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_GetList", ref out_objects);
            // Unlike the other readers, this returns the list itself rather than a result object.
            // A negative errorcode, or no output values at all, gives an empty list with no
            // message.
            if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) >= 0)
            {
                list = dt.ConvertDataTableToHashObjectList();
            }
            return list;
        }

        /// <summary>
        /// 批量删除购物车
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cartidstr"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject DelCartByID(string userid, string cartidstr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            // Same transaction ownership rule as BatchAddCart, applied to deleting cart rows by
            // id.
            bool begunTran = _db.HasBegunTransaction;
            try
            {
                if (!begunTran) _db.BeginTransaction();
                retobject = ExecuteProBatchDelCartById(userid, cartidstr, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject))
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                }
                else
                {
                    if (!begunTran && _db.HasBegunTransaction) _db.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                if (!begunTran && _db.HasBegunTransaction) _db.RollbackTransaction();
                retobject = ReturnObject.GetInstance().GetReturnObject("购物车记录删除失败");
            }
            return retobject;
        }

        /// <summary>
        /// 批量删除购物车
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="datastr"></param>
        /// <param name="_db"></param>
        private IHashObject ExecuteProBatchDelCartById(string userid, string datastr, DbHelper _db)
        {
            IHashObject retobject = ReturnObject.GetInstance().GetReturnObject();
            // Cart ids are ','-separated, so the split searches for ',' instead of ';'. Otherwise
            // the halving and recursion match the cart add and update workers.
            if (datastr.Length > 7999)
            {
                string firstHalf = datastr.Substring(0, datastr.Length / 2);
                firstHalf = firstHalf.Contains(",") ? firstHalf.Substring(0, firstHalf.LastIndexOf(",") + 1) : firstHalf;
                string secondHalf = datastr.Substring(firstHalf.Length);
                firstHalf = firstHalf.LastIndexOf(",") == firstHalf.Length - 1 ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;
                firstHalf = firstHalf.IndexOf(",") == 0 ? firstHalf.Substring(1) : firstHalf;
                secondHalf = secondHalf.LastIndexOf(",") == secondHalf.Length - 1 ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;
                secondHalf = secondHalf.IndexOf(",") == 0 ? secondHalf.Substring(1) : secondHalf;
                retobject = ExecuteProBatchDelCartById(userid, firstHalf, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject)) return retobject;
                retobject = ExecuteProBatchDelCartById(userid, secondHalf, _db);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(retobject)) return retobject;
                return retobject;
            }
            else
            {
                _db.AddParameter("@IDStr", datastr);
                _db.AddParameter("@userid", userid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                IHashObject out_objects = _db.ExecuteOutputParameterProcedure("pB2B_Car_DelData");
                if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
                {
                    retobject["returndata"] = -1;
                    retobject["returnmessage"] = out_objects["errmessage"];
                    return retobject;
                }
                return retobject;
            }

        }
        #endregion
        #region sku

        public IHashObject GetGoodsSkuList(IHashObject Params, DbHelper _db)
        {

            // Built through AppUtils.ReturnObject rather than ReturnObject.GetInstance(). On
            // success the rows are stored under "listdata" instead of "data".
            IHashObject retobject = AppUtils.ReturnObject.GetReturnObject();

            // A missing goodsid key is sent to the procedure as an empty string.
            string goodsid = Params.GetValue<string>("goodsid", "");
            IHashObject out_objects = new HashObject();

            _db.AddParameter("@ptypeid", goodsid);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            _db.AddOutputParameter("skuflag", "");
            _db.AddOutputParameter("skuname", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetSKUByGoods", ref out_objects);
            if (out_objects != null && out_objects.GetValue<int>("errorcode", 0) < 0)
            {
                retobject["returndata"] = -1;
                retobject["returnmessage"] = out_objects["errmessage"];
                return retobject;
            }
            IHashObjectList list = dt.ConvertDataTableToHashObjectList();

            retobject.Add("listdata", list);
            return retobject;
        }
        #endregion

    }
}
