/*
 * Reads and changes a shopper's cart through stored procedures, with one shared CartData instance
 * serving every caller. Each method queues input and output parameters on the passed DbHelper,
 * runs one procedure, and treats a negative errorcode output as failure, returning errmessage as
 * the message. The batch writers DelCartByID and BatchAddCart own the transaction only when the
 * caller has not already begun one. They hand the work to private helpers that split an overlong
 * id or data string into halves and run the procedure once per piece, stopping at the first
 * failing piece.
 */
using System;
using System.Linq;
using Carpa.Web.Script;
using System.Data;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.GoodsBase
{
    /// <summary>
    /// 购物车的数据操作类
    /// </summary>
    public class CartData
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call and reused by every later one.
        /// </summary>
        static CartData data = null;

        /// <summary>
        /// 获取数据操作类实例
        /// </summary>
        /// <returns>购物车实例</returns>
        public static CartData GetInstance()
        {
            if (data == null)
                data = new CartData();
            return data;
        }

        #region 远程运行

        /// <summary>
        /// 获取购物车中的所有商品数据
        /// </summary>
        /// <param name="_db">数据库连接</param>
        /// <param name="userid">操作员ID</param>
        /// <returns>获取结果</returns>
        public IHashObject GetCartList(DbHelper _db, string userid)
        {
            // Starts as the success result; it is replaced only on a procedure error or an
            // exception.
            IHashObject res = AppUtils.ReturnObject.GetReturnObject("", null);
            try
            {
                IHashObject Params = new HashObject();
                _db.AddParameter("@userid", userid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Params receives the output values errorcode and errmessage through the ref
                // argument, while the returned table holds the cart rows.
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_GetList", ref Params);
                // A missing errorcode reads as 0, so only a negative code counts as a failure.
                if (Params != null && Params.GetValue<int>("errorcode", 0) < 0)
                {
                    res = AppUtils.ReturnObject.GetReturnObject(Params.GetValue<string>("errmessage", "错误"), null);
                    return res;
                }

                // An empty cart leaves no data key on the result, so callers must treat its
                // absence as an empty list.
                if (dt != null && dt.Rows.Count > 0)
                    res["data"] = DataUtils.ConvertDataTableToHashObjectList(dt);

            }
            catch (Exception ex)
            {
                // The exception text goes only to the log; the caller gets a fixed message.
                LogUtils.LogToTxt("获取购物车信息错误：" + ex.Message);
                res = AppUtils.ReturnObject.GetReturnObject("获取购物车数据失败", null);
            }

            return res;
        }

        /// <summary>
        /// 添加商品到购物车
        /// </summary>
        /// <param name="_db">数据库对象</param>
        /// <param name="Params">传入参数（商品ID、数量、操作员ID）</param>
        /// <returns>默认数组，分别是返回数值为0时正常，&lt;0为异常，返回信息</returns>
        public IHashObject AddAllSKU(DbHelper _db, IHashObject Params)
        {
            IHashObject res = AppUtils.ReturnObject.GetReturnObject("", null);

            // All three inputs are read as strings, count included, and passed to the procedure
            // unchanged; a missing key becomes an empty string.
            String goodsid = Params.GetValue<String>("goodsid", "");
            string count = Params.GetValue<String>("count", "");
            string userid = Params.GetValue<String>("userid", "");
            try
            {
                IHashObject Params_In = new HashObject();
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@ptypeid", goodsid);
                _db.AddParameter("@bugqty", count);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.AddOutputParameter("carqty", "");
                _db.AddOutputParameter("picname", "");
                // Besides the rows, the procedure reports a cart quantity and a picture name
                // through the carqty and picname outputs.
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_AddAllSKU", ref Params_In);
                if (Params_In != null && Params_In.GetValue<int>("errorcode", 0) < 0)
                {
                    res = AppUtils.ReturnObject.GetReturnObject(Params_In.GetValue<string>("errmessage", "错误"), null);
                    return res;
                }
                // carqty and picname are copied only when rows come back, so a call that returns
                // no rows leaves lstdata, carqty and picname all off the result.
                if (dt != null && dt.Rows.Count > 0)
                {
                    res["lstdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);
                    res["carqty"] = Params_In.GetValue<decimal>("carqty", 0);
                    res["picname"] = Params_In.GetValue<string>("picname", "");
                }
            }
            catch (Exception ex)
            {
                LogUtils.LogToTxt("全规格添加购物车失败：" + ex.Message);
                res = AppUtils.ReturnObject.GetReturnObject("添加购物车失败", null);
            }
            return res;
        }

        /// <summary>
        /// 执行购物车删除
        /// </summary>
        /// <param name="_db">数据库对象</param>
        /// <param name="userid">操作员ID</param>
        /// <param name="datastr">传入id（以“，”隔开）</param>
        /// <returns>执行结果</returns>
        private IHashObject ExecuteProBatchDelCartById(DbHelper _db, string userid, string datastr)
        {
            // Runs pB2B_Car_DelData for a comma separated id list. It opens no transaction of its
            // own; DelCartByID wraps it so that a failure in a later piece also undoes the pieces
            // already run.
            IHashObject res = AppUtils.ReturnObject.GetReturnObject("", null);

            //处理datastr,长度达到8000时需要切分为2个，分别执行
            if (datastr.Length > (8000 - 1))
            {
                string firstHalf = datastr.Substring(0, datastr.Length / 2);
                // The cut is moved back to just after the last comma in the first half. Example:
                // with 8001 characters the first half is 4000; if its last comma is at index 3995
                // it keeps 3996 characters and the second half takes the other 4005.
                firstHalf = firstHalf.Contains(",") ? firstHalf.Substring(0, firstHalf.LastIndexOf(",") + 1) : firstHalf;
                string secondHalf = datastr.Substring(firstHalf.Length);

                // Strips a trailing and then a leading comma from each part so the procedure never
                // gets an empty id at either end.
                firstHalf = firstHalf.LastIndexOf(",") == firstHalf.Length - 1 ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;

                firstHalf = firstHalf.IndexOf(",") == 0 ? firstHalf.Substring(1) : firstHalf;

                secondHalf = secondHalf.LastIndexOf(",") == secondHalf.Length - 1 ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;

                secondHalf = secondHalf.IndexOf(",") == 0 ? secondHalf.Substring(1) : secondHalf;

                res = ExecuteProBatchDelCartById(_db, userid, firstHalf);
                // If the first part fails, the second is not run and the failing result is
                // returned.
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(res))
                    return res;
                res = ExecuteProBatchDelCartById(_db, userid, secondHalf);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(res))
                    return res;

                return res;
            }

            // Strings under 8000 characters go to the procedure in a single call.
            _db.AddParameter("@IDStr", datastr);
            _db.AddParameter("@userid", userid);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            //调用数据Sql
            IHashObject Params_In = _db.ExecuteOutputParameterProcedure("pB2B_Car_DelData");
            //异常数据判断
            if (Params_In != null && Params_In.GetValue<int>("errorcode", 0) < 0)
            {
                res = AppUtils.ReturnObject.GetReturnObject(Params_In.GetValue<string>("errmessage", "错误"), null);
                return res;
            }

            return res;
        }

        /// <summary>
        /// 进行购物车删除
        /// </summary>
        /// <param name="_db">数据库对象</param>
        /// <param name="userid">操作员ID</param>
        /// <param name="cartidstr">传入id（以“，”隔开）</param>
        /// <returns>执行结果</returns>
        public IHashObject DelCartByID(DbHelper _db, string userid, string cartidstr)
        {
            IHashObject returnobject = Utils.AppUtils.ReturnObject.GetReturnObject("", null);
            // Remembers whether the caller already had a transaction open; only when it did not
            // does this method begin, commit or roll back.
            bool isbegan = _db.HasBegunTransaction;

            try
            {
                if (!isbegan)
                    _db.BeginTransaction();

                // Any split pieces run inside this one transaction, so a failure after the first
                // piece rolls back the earlier ones as well.
                returnobject = ExecuteProBatchDelCartById(_db, userid, cartidstr);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(returnobject))
                {
                    // Rolls back only a transaction this method started; one begun by the caller
                    // is left for the caller to end.
                    if (!isbegan && _db.HasBegunTransaction) _db.RollbackTransaction();
                    return returnobject;
                }

                if (!isbegan && _db.HasBegunTransaction) _db.CommitTransaction();
            }
            catch (Exception ex)
            {

                LogUtils.LogToTxt("购物车删除失败：" + ex.Message);

                if (!isbegan && _db.HasBegunTransaction)
                    _db.RollbackTransaction();
                // The exception message is logged above; the caller sees only the fixed text.
                returnobject = ReturnObject.GetInstance().GetReturnObject("购物车删除失败", null);
            }
            return returnobject;
        }

        /// <summary>
        /// 进行购物车信息更新
        /// </summary>
        /// <param name="_db">数据库对象</param>
        /// <param name="userid">操作员ID</param>
        /// <param name="goodsid">商品ID</param>
        /// <param name="datastr">购物车数据</param>
        /// <returns>执行结果</returns>
        private IHashObject ExecuteProBatchAddCart(DbHelper _db, string userid, string goodsid, string datastr)
        {
            // Runs pB2B_Car_BatchUpdateData for one goods id and a semicolon separated data
            // string, halving long strings like the delete helper but cutting at semicolons.
            IHashObject returnobject = AppUtils.ReturnObject.GetReturnObject("", null);
            //处理datastr,长度达到8000时需要切分为2个，分别执行
            if (datastr.Length > (8000 - 1))
            {
                string firstHalf = datastr.Substring(0, datastr.Length / 2);
                firstHalf = firstHalf.Contains(";") ? firstHalf.Substring(0, firstHalf.LastIndexOf(";") + 1) : firstHalf;
                string secondHalf = datastr.Substring(firstHalf.Length);

                // Removes a trailing and then a leading semicolon from each part before it is
                // passed on.
                firstHalf = firstHalf.LastIndexOf(";") == firstHalf.Length - 1 ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;

                firstHalf = firstHalf.IndexOf(";") == 0 ? firstHalf.Substring(1) : firstHalf;

                secondHalf = secondHalf.LastIndexOf(";") == secondHalf.Length - 1 ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;

                secondHalf = secondHalf.IndexOf(";") == 0 ? secondHalf.Substring(1) : secondHalf;

                returnobject = ExecuteProBatchAddCart(_db, userid, goodsid, firstHalf);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(returnobject))
                    return returnobject;
                returnobject = ExecuteProBatchAddCart(_db, userid, goodsid, secondHalf);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(returnobject))
                    return returnobject;

                return returnobject;
            }
            //添加数据传入参数
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@ptypeid", goodsid);
            _db.AddParameter("@colsizeidstr ", datastr);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            //调用数据Sql
            IHashObject Params_In = _db.ExecuteOutputParameterProcedure("pB2B_Car_BatchUpdateData");
            //异常数据判断
            if (Params_In != null && Params_In.GetValue<int>("errorcode", 0) < 0)
            {
                // Failure is written straight into returndata and returnmessage of the existing
                // result instead of building a new result object.
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = Params_In["errmessage"];
                return returnobject;
            }
            return returnobject;
        }

        /// <summary>
        /// 批量添加购物车
        /// </summary>
        /// <param name="_db">数据库对象</param>
        /// <param name="userid">操作员ID</param>
        /// <param name="goodsid">商品ID</param>
        /// <param name="datastr">购物车数据（以“；”隔开）</param>
        /// <returns>执行结果</returns>
        public IHashObject BatchAddCart(DbHelper _db, string userid, string goodsid, string datastr)
        {
            IHashObject res = AppUtils.ReturnObject.GetReturnObject("", null);
            // Same transaction ownership rule as DelCartByID: begin, commit and roll back only
            // when no transaction was open on entry.
            bool isbegan = _db.HasBegunTransaction;

            try
            {
                if (!isbegan)
                    _db.BeginTransaction();

                res = ExecuteProBatchAddCart(_db, userid, goodsid, datastr);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(res))
                {
                    if (!isbegan && _db.HasBegunTransaction)
                        _db.RollbackTransaction();
                    return res;
                }

                if (!isbegan && _db.HasBegunTransaction)
                    _db.CommitTransaction();
            }
            catch (Exception)
            {
                if (!isbegan && _db.HasBegunTransaction)
                    _db.RollbackTransaction();
                // The exception is neither logged nor passed on; the caller gets a fixed message.
                res = ReturnObject.GetInstance().GetReturnObject("购物车更新失败", null);
            }

            return res;
        }
        #endregion
    }
}
