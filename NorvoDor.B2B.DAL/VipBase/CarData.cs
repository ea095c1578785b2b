/*
 * Cart operations for the user held in AppUtils.UserInfo.UserID: list, add one item, delete by id
 * string and clear. Each method starts from a result with returndata 0 and an empty returnmessage,
 * runs one stored procedure on the given DbHelper, and switches to returndata -1 with the
 * procedure's errmessage when errorcode comes back negative. Any exception is swallowed and
 * replaced by a fixed message, so callers only ever receive the result object.
 */
using Carpa.Web.Script;
using System.Data;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.VipBase
{
    /// <summary>
    /// 购物车操作类
    /// </summary>
    public class CarData
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call and reused.
        /// </summary>
        static CarData data = null;

        /// <summary>
        ///  获取单一实例数据
        /// </summary>
        /// <returns>使用对象</returns>
        public static CarData GetInstance()
        {
            if (data == null)
                data = new CarData();
            return data;
        }

        /// <summary>
        /// 获取购物车中商品数据
        /// </summary>
        /// <param name="_db">数据库连接</param>
        /// <returns>执行结果</returns>
        public IHashObject GetCarList(DbHelper _db)
        {
            // Starts as the success result; failures overwrite the two keys in place.
            IHashObject res = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { 0, "" });

            string userid = AppUtils.UserInfo.UserID;

            try
            {
                IHashObject Params = new HashObject();

                _db.AddParameter("@userid", userid);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Same procedure as the goods cart list, but the user comes from the session and
                // rows land under lstdata.
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_GetList", ref Params);
                if (Params != null && Params.GetValue<int>("errorcode", 0) < 0)
                {
                    res["returndata"] = -1;
                    res["returnmessage"] = Params["errmessage"];
                    return res;
                }

                // No rows leaves lstdata unset on the result.
                if (dt != null && dt.Rows.Count > 0)
                    res["lstdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);

            }
            catch
            {
                res["returndata"] = -1;
                res["returnmessage"] = "获取购物车数据失败！";
            }

            return res;
        }

        /// <summary>
        /// 将商品添加到购物车中
        /// </summary>
        /// <param name="Params">传入参数</param>
        /// <param name="_db">数据库连接</param>
        /// <returns>执行结果</returns>
        public IHashObject AddCarData(IHashObject Params, DbHelper _db)
        {
            IHashObject res = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { 0, "" });

            string userid =AppUtils.UserInfo.UserID;

            try
            {
                IHashObject Params_In = new HashObject();

                _db.AddParameter("@userid", userid);
                // Missing goods, color and size ids become empty strings and a missing qty becomes
                // 0; the values are passed on without checks.
                _db.AddParameter("@ptypeid", Params.GetValue<string>("goodsid", ""));
                _db.AddParameter("@colorid", Params.GetValue<string>("colorid", ""));
                _db.AddParameter("@sizeid", Params.GetValue<string>("sizeid", ""));
                _db.AddParameter("@qty", Params.GetValue<int>("qty", 0));

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Only the output parameters are used; the ref argument receives errorcode and
                // errmessage.
                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Car_AddData", ref Params_In);
                if (Params_In != null && Params_In.GetValue<int>("errorcode", 0) < 0)
                {
                    res["returndata"] = -1;
                    res["returnmessage"] = Params_In["errmessage"];
                    return res;
                }

            }
            catch
            {
                res["returndata"] = -1;
                res["returnmessage"] = "添加购物车数据失败！";
            }

            return res;

        }

        /// <summary>
        /// 从购物车中删除商品
        /// </summary>
        /// <param name="Params">传入参数</param>
        /// <param name="_db">数据库链接</param>
        /// <returns>执行结果</returns>
        public IHashObject DelCarData(IHashObject Params, DbHelper _db)
        {
            IHashObject res = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;

            try
            {
                IHashObject Params_In = new HashObject();

                // The cartid value goes to @IDStr in one piece, without the splitting that
                // CartData applies to long id strings.
                _db.AddParameter("@IDStr", Params.GetValue<string>("cartid", ""));
                _db.AddParameter("@userid", userid);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Car_DelData", ref Params_In);
                if (Params_In != null && Params_In.GetValue<int>("errorcode", 0) < 0)
                {
                    res["returndata"] = -1;
                    res["returnmessage"] = Params_In["errmessage"];
                    return res;
                }

            }
            catch
            {
                res["returndata"] = -1;
                res["returnmessage"] = "删除购物车数据失败！";
            }

            return res;
        }

        /// <summary>
        /// 清空购物车
        /// </summary>
        /// <param name="_db">数据库连接</param>
        /// <returns>执行结果</returns>
        public IHashObject ClearCarData(DbHelper _db)
        {
            IHashObject res = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;

            try
            {
                IHashObject Params = new HashObject();

                _db.AddParameter("@userid", userid);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                // Any rows the procedure returns are passed back under lstdata.
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_ClearData", ref Params);
                if (Params != null && Params.GetValue<int>("errorcode", 0) < 0)
                {
                    res["returndata"] = -1;
                    res["returnmessage"] = Params["errmessage"];
                    return res;
                }
                if (dt != null && dt.Rows.Count > 0)
                    res["lstdata"] = DataUtils.ConvertDataTableToHashObjectList(dt);

            }
            catch
            {
                res["returndata"] = -1;
                res["returnmessage"] = "清空购物车失败！";
            }

            return res;

        }
    }
}
