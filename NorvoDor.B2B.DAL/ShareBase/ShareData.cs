/*
 * Shared data-access helpers for goods details and images, the shopping cart, category and brand
 * trees, and system configuration rows. Each method binds parameters on the caller's DbHelper,
 * runs one stored procedure and turns the errorcode/errmessage outputs or result rows into a
 * return object or list. The two cart writers open a transaction only when the caller has none.
 * They also split long id strings recursively, so each procedure call receives a shorter piece.
 * The category and brand readers reshape flat rows into a two-level tree with childrendata lists.
 */
using Carpa.Web.Script;
using NorvoDor.Utils;
using System;
using System.Data;
using System.Linq;
namespace NorvoDor.B2B.DAL.ShareBase
{
    /// <summary>
    /// 共用方法
    /// </summary>
    public class ShareData
    {
        /// <summary>
        /// Shared instance returned by GetInstance; it is created on the first request and reused
        /// afterwards.
        /// </summary>
        private static ShareData data = null;
        public static ShareData GetInstance()
        {
            if (data == null)
                data = new ShareData();
            return data;
        }

        #region 获取商品基本信息
        /// <summary>
        /// 获取商品基本信息
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="goodsid">商品编号</param>
        /// <param name="userID">用户编号</param>
        /// <returns></returns>
        public IHashObject GetGoodsData(Carpa.Web.Script.DbHelper _db,string goodsid,string userID)
        {
            // On success the first returned row is placed under data. An errorcode below zero
            // yields -1 with the procedure's message, and an empty result set yields a fresh
            // failure object (数据获取失败！) instead of an empty data entry.
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            IHashObject output;
            _db.AddParameter("@ptypeid", goodsid);
            _db.AddParameter("@userid ", userID);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetData", out output);
            #region 判断返回结果
            if (output != null && output.GetValue<int>("errorcode", 0) < 0)
            {
                result["returndata"] = -1;
                result["returnmessage"] = output["errmessage"];
                return result;
            }
            #endregion

            if (dt != null && dt.Rows.Count>0)
            {
                IHashObjectList datalist = DataUtils.ConvertDataTableToHashObjectList(dt);
                result.Add("data", datalist[0]);
            }
            else
            {
                return ReturnObject.GetInstance().GetReturnObject("数据获取失败！");
            }
            return result;
        }
        #endregion

        #region 获取商品图片
        private IHashObject GetImg_Goods(Carpa.Web.Script.DbHelper _db, string goodsid, string procName)
        {
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            IHashObject output;
            _db.AddParameter("@ptypeid", goodsid);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter(procName, out output);
            #region 判断返回结果
            if (output != null && output.GetValue<int>("errorcode", 0) < 0)
            {
                result["returndata"] = -1;
                result["returnmessage"] = output["errmessage"];
                return result;
            }
            #endregion
            IHashObjectList datalist = new HashObjectList();
            if (dt != null && dt.Rows.Count > 0)
            {
                datalist = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            result.Add("data", datalist);
            return result;
        }

        public IHashObject GetGoodsImg(Carpa.Web.Script.DbHelper _db, string goodsid)
        {
            return GetImg_Goods(_db,goodsid,"pB2B_Goods_GetGoodsImgData");
        }

        public IHashObject GetGoodsDetailImg(Carpa.Web.Script.DbHelper _db, string goodsid)
        {
            return GetImg_Goods(_db, goodsid, "pB2B_Goods_GetGoodsDetailImgData");
        }
        #endregion

        #region 购物车操作
        /// <summary>
        /// 购物车批量插入操作
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="goodsid"></param>
        /// <param name="datastr"></param>
        /// <returns></returns>
        public IHashObject BatchAddCart(Carpa.Web.Script.DbHelper _db, string userid, string goodsid, string datastr)
        {
            // hasBeginTransaction records whether the caller already opened a transaction. This
            // method then begins, commits and rolls back only a transaction it started itself,
            // leaving an outer one for its owner to finish.
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            bool hasBeginTransaction = _db.HasBegunTransaction;
            try
            {
                if (!hasBeginTransaction)
                    _db.BeginTransaction();
                result = ExecuteProBatchAddCart(_db, userid, goodsid, datastr);
                // A failure reported in the return object, not just an exception, triggers
                // rollback. Split pieces that already succeeded are then undone together with the
                // failing one when this method owns the transaction.
                if (ReturnObject.GetInstance().CheckReturnObjectIsOk(result) == false)
                {
                    if (!hasBeginTransaction && _db.HasBegunTransaction)
                        _db.RollbackTransaction();
                }
                else
                {
                    if (!hasBeginTransaction && _db.HasBegunTransaction)
                        _db.CommitTransaction();
                }
            }
            catch (Exception)
            {
                // Exceptions, including a null datastr reaching .Length, roll back the owned
                // transaction and are reported as 购物车添加失败 rather than rethrown.
                if (!hasBeginTransaction && _db.HasBegunTransaction)
                    _db.RollbackTransaction();
                result = ReturnObject.GetInstance().GetReturnObject("购物车添加失败");
            }
            return result;
        }
        /// <summary>
        /// Strings longer than 7999 characters are split near the middle at a ';' entry boundary,
        /// and each half is handled by a recursive call, so pieces keep halving until each fits.
        /// For example, take a 9000-character string whose last ';' before index 4500 sits at index
        /// 4490. The first half is characters 0–4490, and the second starts at 4491 with 4509
        /// characters. Both are under the limit, so each reaches the procedure once.
        /// </summary>
        private IHashObject ExecuteProBatchAddCart(Carpa.Web.Script.DbHelper _db, string userid, string goodsid, string datastr)
        {
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            //如果拼接字符串过长的话，分段保存
            if (datastr.Length > 7999)
            {
                string firstHalf = datastr.Substring(0, datastr.Length / 2);
                firstHalf = firstHalf.Contains(";") ? firstHalf.Substring(0, firstHalf.LastIndexOf(";") + 1) : firstHalf;
                string secondHalf = datastr.Substring(firstHalf.Length);
                // The cut leaves the boundary ';' on the first half, so these steps strip a
                // trailing or leading separator from each piece. The second half is taken from
                // firstHalf's length before stripping, so no character is lost or repeated.
                firstHalf = firstHalf.LastIndexOf(";") == (firstHalf.Length - 1) ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;
                firstHalf = firstHalf.IndexOf(";") == 0 ? firstHalf.Substring(1) : firstHalf;
                secondHalf = secondHalf.LastIndexOf(";") == (secondHalf.Length - 1) ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;
                secondHalf = secondHalf.IndexOf(";") == 0 ? secondHalf.Substring(1) : secondHalf;
                // The second half runs only if the first succeeded. The second call's result is
                // returned either way, so the first failure stops the chain and is what the caller
                // sees.
                result = ExecuteProBatchAddCart(_db, userid, goodsid, firstHalf);
                if (ReturnObject.GetInstance().CheckReturnObjectIsOk(result) == false)
                {
                    return result;
                }
                else
                {
                    result = ExecuteProBatchAddCart(_db, userid, goodsid, secondHalf);
                    if (ReturnObject.GetInstance().CheckReturnObjectIsOk(result) == false)
                    {
                        return result;
                    }
                    else
                    {
                        return result;
                    }
                }
            }

            // Only calls that did not split reach this point, so parameters are bound and the
            // procedure runs once per piece of datastr.
            _db.AddParameter("@userid", userid);
            _db.AddParameter("@ptypeid", goodsid);
            _db.AddParameter("@colsizeidstr ", datastr);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            // ExecuteOutputParameterProcedure returns just the output values; this write reads no
            // rows.
            IHashObject output = _db.ExecuteOutputParameterProcedure("pB2B_Car_BatchUpdateData");
            #region 判断返回结果
            if (output != null && output.GetValue<int>("errorcode", 0) < 0)
            {
                result["returndata"] = -1;
                result["returnmessage"] = output["errmessage"];
                return result;
            }
            #endregion
            return result;
        }
        /// <summary>
        /// 获取当前用户购物车
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public IHashObjectList GetCartInfo(Carpa.Web.Script.DbHelper _db, string userid)
        {
            IHashObjectList result = new HashObjectList();
            IHashObject output;
            _db.AddParameter("@userid ", userid);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_GetList", out output);
            #region 判断返回结果
            // Rows are converted only when the output object exists and errorcode is zero or more.
            // Otherwise the empty list created at the start is returned, so a failure looks the
            // same as an empty cart.
            if (output != null && output.GetValue<int>("errorcode", 0) >= 0)
            {
                result = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// 删除购物车
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cartidstr"></param>
        /// <returns></returns>
        public IHashObject DelCartByID(Carpa.Web.Script.DbHelper _db, string userid, string cartidstr)
        {
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            // Same ownership rule as BatchAddCart: begin, commit or roll back only when no
            // transaction was already open on _db.
            bool hasBeginTransaction = _db.HasBegunTransaction;
            try
            {
                if (!hasBeginTransaction)
                    _db.BeginTransaction();

                result = ExecuteProBatchDelCartById(_db, userid, cartidstr);

                if (ReturnObject.GetInstance().CheckReturnObjectIsOk(result) == false)
                {
                    if (!hasBeginTransaction && _db.HasBegunTransaction)
                        _db.RollbackTransaction();
                }
                else
                {
                    if (!hasBeginTransaction && _db.HasBegunTransaction)
                        _db.CommitTransaction();
                }
            }
            catch (Exception)
            {
                if (!hasBeginTransaction && _db.HasBegunTransaction)
                    _db.RollbackTransaction();
                result = ReturnObject.GetInstance().GetReturnObject("购物车记录删除失败");
            }
            return result;
        }
        private IHashObject ExecuteProBatchDelCartById(Carpa.Web.Script.DbHelper _db,string userid, string datastr)
        {
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            //如果拼接字符串过长的话，分段保存
            if (datastr.Length > 7999)
            {
                string firstHalf = datastr.Substring(0, datastr.Length / 2);
                firstHalf = firstHalf.Contains(",") ? firstHalf.Substring(0, firstHalf.LastIndexOf(",")+1) : firstHalf;
                string secondHalf = datastr.Substring(firstHalf.Length);
                firstHalf = firstHalf.LastIndexOf(",") == (firstHalf.Length - 1) ? firstHalf.Substring(0, firstHalf.Length - 1) : firstHalf;
                firstHalf = firstHalf.IndexOf(",") == 0 ? firstHalf.Substring(1) : firstHalf;
                secondHalf = secondHalf.LastIndexOf(",") == (secondHalf.Length - 1) ? secondHalf.Substring(0, secondHalf.Length - 1) : secondHalf;
                secondHalf = secondHalf.IndexOf(",") == 0 ? secondHalf.Substring(1) : secondHalf;
                result = ExecuteProBatchDelCartById(_db, userid, firstHalf);
                if (ReturnObject.GetInstance().CheckReturnObjectIsOk(result) == false)
                {
                    return result;
                }
                else
                {
                    result = ExecuteProBatchDelCartById(_db, userid, secondHalf);
                    if (ReturnObject.GetInstance().CheckReturnObjectIsOk(result) == false)
                    {
                        return result;
                    }
                    else
                    {
                        return result;
                    }
                }
            }

            // Reached only for pieces of 7999 characters or fewer, so each pB2B_Car_DelData call
            // receives one piece of the id list.
            _db.AddParameter("@IDStr", datastr);
            _db.AddParameter("@userid", userid);

            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            IHashObject output = _db.ExecuteOutputParameterProcedure("pB2B_Car_DelData");
            #region 判断返回结果
            if (output != null && output.GetValue<int>("errorcode", 0) < 0)
            {
                result["returndata"] = -1;
                result["returnmessage"] = output["errmessage"];
                return result;
            }
            #endregion
            return result;
        }
        #endregion

        /// <summary>
        /// 获得用户权限内的分类
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="IsAll">是否获得全部数据 1为全部分类（包含默认的全部分类类型） 0为标准分类</param>
        public IHashObjectList GetCtgByUser(Carpa.Web.Script.DbHelper _db, string UserID, int IsAll = 0)
        {
            IHashObjectList datalist = new HashObjectList();
            IHashObjectList newdatalist = new HashObjectList();

            try
            {
                IHashObject output;
                _db.AddParameter("@userid", UserID);
                _db.AddParameter("@isall", IsAll);
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_Ctg", out output);

                if (dt != null && dt.Rows.Count > 0)
                    datalist = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            catch (Exception ex)
            {
                // Errors are logged with the exception message and replaced by an empty list, so
                // the method returns an empty tree instead of throwing.
                LogUtils.LogToTxt(string.Format("获取分类错误：{0}", ex.Message));
                datalist = new HashObjectList();
            }

            // Rows become a two-level tree: rows with parid "0" are top-level, and each gets
            // childrendata holding the rows whose parid equals its ctgid. Deeper rows are not
            // nested further. For example, A(ctgid 1, parid 0), B(ctgid 2, parid 1) and C(ctgid 3,
            // parid 2) give A with children [B], and C appears nowhere.
            if (datalist != null && datalist.Count > 0)
            {
                foreach (var item in datalist)
                {
                    if (item.GetValue<string>("parid", "").Equals("0"))
                        newdatalist.Add(item);
                }

                foreach (var obj in newdatalist)
                {
                    // The child list is filtered from the full flat list for each top-level entry,
                    // so the work grows with top-level count times row count.
                    obj["childrendata"] = datalist.Where(c => c.GetValue<string>("parid", "").Equals(obj.GetValue<string>("ctgid"))).ToList<IHashObject>();
                }
            }
            return newdatalist;
        }

        /// <summary>
        /// 品牌分类
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="IsAll">是否获得全部数据 1为全部分类（包含默认的全部分类类型） 0为标准分类</param>
        public IHashObjectList GetBrandByUser(Carpa.Web.Script.DbHelper _db, string UserID, int IsAll = 0)
        {
            IHashObjectList datalist = new HashObjectList();
            IHashObjectList newdatalist = new HashObjectList();

            try
            {
                IHashObject output;
                _db.AddParameter("@userid", UserID);
                _db.AddParameter("@isall", IsAll);
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_Brand", out output);

                if (dt != null && dt.Rows.Count > 0)
                    datalist = DataUtils.ConvertDataTableToHashObjectList(dt);
            }
            catch (Exception ex)
            {
                LogUtils.LogToTxt(string.Format("获取分类错误：{0}", ex.Message));
                datalist = new HashObjectList();
            }

            // Same tree shaping as GetCtgByUser, except top-level brands are marked by parid "-1"
            // and children are matched against brandid.
            if (datalist != null && datalist.Count > 0)
            {
                foreach (var item in datalist)
                {
                    if (item.GetValue<string>("parid", "").Equals("-1"))
                        newdatalist.Add(item);
                }

                foreach (var obj in newdatalist)
                {
                    obj["childrendata"] = datalist.Where(c => c.GetValue<string>("parid", "").Equals(obj.GetValue<string>("brandid"))).ToList<IHashObject>();
                }
            }
            return newdatalist;
        }
        /// <summary>
        /// 获取配置图片
        /// </summary>
        /// <returns></returns>
        public IHashObject GetConfigSysImg(Carpa.Web.Script.DbHelper _db)
        {
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            IHashObject obj = null;

            try
            {
                DataTable dt = _db.ExecuteProcedure("pB2B_Config_SysImg");
                // An empty result and an exception both set returndata to -1 but with different
                // messages (失败 versus 出错), which is how a caller tells them apart. On success only
                // the first row is returned, as objdata.
                if (dt == null || dt.Rows.Count== 0)
                {
                    result["returndata"] = -1;
                    result["returnmessage"] = "获取配置图片失败！";
                    return result;
                }
                obj = DataUtils.ConvertDataRowToHashObject(dt.Rows[0]);
                result["objdata"] = obj;
            }
            catch
            {
                result["returndata"] = -1;
                result["returnmessage"] = "获取配置图片出错！";
            }
            return result;
        }
        /// <summary>
        /// 获取配置数据
        /// </summary>
        /// <returns></returns>
        public IHashObject GetConfigData(Carpa.Web.Script.DbHelper _db)
        {
            IHashObject result = ReturnObject.GetInstance().GetReturnObject();
            IHashObject obj = null;

            try
            {
                DataTable dt = _db.ExecuteProcedure("pB2B_Config_GetData");
                // Mirrors GetConfigSysImg for pB2B_Config_GetData: first row as objdata, -1 with
                // 失败 when nothing comes back, and -1 with 出错 on an exception.
                if (dt == null || dt.Rows.Count == 0)
                {
                    result["returndata"] = -1;
                    result["returnmessage"] = "获取配置数据失败！";
                    return result;
                }
                obj = DataUtils.ConvertDataRowToHashObject(dt.Rows[0]);
                result["objdata"] = obj;
            }
            catch
            {
                result["returndata"] = -1;
                result["returnmessage"] = "获取配置数据出错！";
            }
            return result;
        }
    }
}
