/*
 * Logs a dealer in and out by setting and clearing the session user in AppUtils.UserInfo, which
 * the other data classes read to find the current user. DoLogin checks the name and transformed
 * password with a stored procedure and, on success, saves the user's id and details; DoLoginOut
 * resets both values to null.
 */
using Carpa.Web.Script;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.VipBase
{
    /// <summary>
    /// 经销商登录操作类
    /// </summary>
    public class LoginData
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call and reused.
        /// </summary>
        static LoginData data = null;

        /// <summary>
        /// 获取单一实例数据
        /// </summary>
        /// <returns>LoginData对象</returns>
        public static LoginData GetInstance()
        {
            if (data == null)
                data = new LoginData();
            return data;
        }

        /// <summary>
        /// 经销商登录
        /// </summary>
        /// <param name="Params">传入参数</param>
        /// <param name="_db">数据库链接</param>
        /// <returns>登录用户信息</returns>
        public IHashObject DoLogin(IHashObject Params, DbHelper _db)
        {
            IHashObject res = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { 0, "" });

            string username = Params.GetValue<string>("username", "");
            string userpwd = Params.GetValue<string>("userpwd", "");

            IHashObject user = null;

            try
            {
                // The procedure receives the password only after CharCrypt.Encrypt_MD5 has
                // transformed it, never the text as typed.
                userpwd = CharCrypt.Encrypt_MD5(userpwd);

                IHashObject Params_In = new HashObject();

                _db.AddParameter("@username", username);
                _db.AddParameter("@userpwd", userpwd);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                var dt_user = _db.ExecuteProcedureAndOutputParameter("pB2B_WLDW_Login", ref Params_In);
                if (Params_In != null && Params_In.GetValue<int>("errorcode", 0) < 0)
                {
                    res["returndata"] = -1;
                    res["returnmessage"] = Params_In["errmessage"];
                    return res;
                }

                // No returned row is reported with a fixed wrong name or password message.
                if (dt_user == null || dt_user.Rows.Count == 0)
                {
                    res["returndata"] = -1;
                    res["returnmessage"] = "用户名或密码错误！";
                    return res;
                }

                user = new HashObject();

                IHashObject tmp = DataUtils.ConvertDataRowToHashObject(dt_user.Rows[0]);

                // The user id is the btypeid column of the first row; usercode keeps the name as
                // typed.
                user["userid"] = tmp.GetValue<string>("btypeid", "");
                user["usercode"] = username;
                user["username"] = tmp.GetValue<string>("btypename");
                // Session state is set only here, after every check has passed, so a failed login
                // leaves any previous user in place.
                Utils.AppUtils.UserInfo.UserID = user.GetValue<string>("userid", "");
                Utils.AppUtils.UserInfo.LoginUser = user;
                res["objdata"] = user;
            }
            catch
            {
                res["returndata"] = -1;
                res["returnmessage"] = "登录失败！";
            }

            return res;
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns>运行结果</returns>
        public IHashObject DoLoginOut()
        {
            IHashObject res = new HashObject(new string[] { "returndata", "returnmessage" }
                                , new object[] { 0, "" });
            try
            {
                // Clears the values set by DoLogin, so the session based methods in other classes
                // no longer find a user.
                Utils.AppUtils.UserInfo.UserID = null;
                Utils.AppUtils.UserInfo.LoginUser = null;
            }
            catch
            {
                res["returndata"] = -1;
                res["returnmessage"] = "退出登录失败！";
            }
            return res;
        }
    }
}
