/*
 * Runs login and logout for the web layer through one lazily created shared instance. A login
 * opens one database helper, checks the registration code first and returns that result as it is
 * when ReturnObject rejects it; only after that does LoginData see the parameters. Logout goes
 * straight to LoginData.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.DAL;
using NorvoDor.B2B.DAL.Base;
using NorvoDor.B2B.DAL.VipBase;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    /// <summary>
    /// 登录相关操作
    /// </summary>
    public class LoginBusiness
    {
        private static LoginBusiness business = null;

        public static LoginBusiness GetInstance()
        {
            if (business == null)
                business = new LoginBusiness();

            return business;
        }

        /// <summary>
        /// 执行登录
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject DoLogin(IHashObject Params)
        {
            // This default never reaches the caller, because the registration check's result
            // replaces it on every path.
            IHashObject objreturn = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            using(DbHelper dbhelper = AppUtils.CreateDbHelper() )
            {
                //验证注册码过期
                objreturn = CommentData.GetInstance().CheckRegCode(dbhelper);
                if (! ReturnObject.GetInstance().CheckReturnObjectIsOk( objreturn ))
                {
                    return objreturn;
                }

                objreturn = LoginData.GetInstance().DoLogin(Params, dbhelper);
            }
            

            return objreturn;
        }

        /// <summary>
        /// 执行退出
        /// </summary>
        /// <returns></returns>
        public IHashObject DoLoginOut()
        {
            return LoginData.GetInstance().DoLoginOut();
        }
    }
}
