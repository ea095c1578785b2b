/*
 * Serves the login page and its AJAX login, and handles logout. The page gets image and data
 * settings from CommentBusiness through ViewBag. The token-checked POST requires a login name,
 * calls LoginBusiness and adds the home page URL on success. Logout calls LoginBusiness and
 * redirects back to the login page.
 */
using System;
using System.Web;
using System.Web.Mvc;

using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.Business;
using NorvoDor.B2B.Web.SysUtils;

namespace NorvoDor.B2B.Web.Controllers
{
    public class LoginController : BaseController
    {
        #region 登陆验证

        public ActionResult Index()
        {
            IHashObject objconfig = CommentBusiness.GetInstance().GetLoginConfig();

            ViewBag.objconfigimg = objconfig.GetValue<IHashObject>("objconfigimg", null);

            ViewBag.objconfigdata = objconfig.GetValue<IHashObject>("objconfigdata", null);

            return View();
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult Index_DoLogin()
        {
            IHashObject objreturn = AppUtils.ReturnObject.GetReturnObject("");

            //从页面得到的参数信息
            string loginname = Request.Params["loginname"];
            string loginpwd = Request.Params["loginpwd"];

            // Only the name is checked here. An empty password is still passed on to
            // LoginBusiness.
            if (String.IsNullOrEmpty(loginname))
            {
                objreturn["returndata"] = -1;
                objreturn["returnmessage"] = "请传入正确参数！";
            }
            else
            {
                IHashObject objloginpara = new HashObject();
                objloginpara["username"] = loginname;
                objloginpara["userpwd"] = loginpwd;

                objreturn = LoginBusiness.GetInstance().DoLogin(objloginpara);
                // A negative returndata, or a missing one that defaults to -1, goes back
                // unchanged. A non-negative code is not enough on its own: objdata must also be
                // present.
                if (objreturn.GetValue<int>("returndata", -1) < 0)
                {
                    return Json(objreturn);
                }

                IHashObject objreturndata = objreturn.GetValue<IHashObject>("objdata");

                if ( (objreturndata==null) )
                {
                    objreturn["returndata"] = -1;
                    objreturn["returnmessage"] = "登录失败！";
                }
                else //登录成功
                {
                    // The client navigates to this URL after a successful login.
                    objreturn["url"] = AppB2BSettings.SystemUrlPath + "/Home/Index";
                }
            }

            return Json(objreturn);
        }

        public ActionResult UserLoginOut()
        {
            LoginBusiness.GetInstance().DoLoginOut();

            return RedirectToAction("Index", "Login");
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult Login_UserInfo()
        {
            // Returns only the basic result object built from an empty message; nothing is read or
            // looked up.
            IHashObject objreturn = AppUtils.ReturnObject.GetReturnObject("");

            return Json(objreturn);
        }

        #endregion

    }

}
