/*
 * Builds the result objects used to report success or failure: returndata is 0 when msg is null or
 * empty and -1 otherwise. CheckReturnObjectIsOk accepts any non-negative returndata, treats a null
 * object as failure and reads a missing returndata with -1 as the default.
 */
using Carpa.Web.Script;

namespace NorvoDor.Utils
{
    /// <summary>
    /// 返回对象：returndata 大于等于0成功 小于0 有错误，returnmessage 提示信息
    /// </summary>
    public class ReturnObject
    {
        static ReturnObject instance = null;

        public static ReturnObject GetInstance()
        {
            if (instance == null)
                instance = new ReturnObject();
            return instance;
        }

        /// <param name="msg">为空表示成功，否则为错误信息</param>
        /// <param name="data">不为空时放在 data 中返回</param>
        public IHashObject GetReturnObject(string msg = "", object data = null)
        {
            IHashObject ret = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { string.IsNullOrEmpty(msg) ? 0 : -1, msg ?? "" });
            if (data != null)
                ret["data"] = data;
            return ret;
        }

        public bool CheckReturnObjectIsOk(IHashObject ret)
        {
            return ret != null && ret.GetValue<int>("returndata", -1) >= 0;
        }
    }
}
