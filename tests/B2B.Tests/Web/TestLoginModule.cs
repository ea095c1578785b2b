using System;
using System.Web;
using Carpa.Web.Script;
using NorvoDor.Utils;

namespace B2B.Tests.Web
{
    /// <summary>
    /// Test only, added to the Web.config of a test copy of the site (never to the shipped one): a request
    /// with the header X-Test-User gets that dealer as its session user, set the way LoginData.DoLogin sets it.
    /// </summary>
    public class TestLoginModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.PostAcquireRequestState += (sender, e) =>
            {
                string usercode = app.Context.Request.Headers["X-Test-User"];
                if (string.IsNullOrEmpty(usercode) || app.Context.Session == null) return;
                using (DbHelper db = AppUtils.CreateDbHelper())
                {
                    db.AddParameter("@usercode", usercode);
                    IHashObject row = db.SelectFirstRow("select btypeid, btypename from Btype where usercode = @usercode");
                    IHashObject user = new HashObject();
                    user["userid"] = row.GetValue<string>("btypeid", "");
                    user["usercode"] = usercode;
                    user["username"] = row.GetValue<string>("btypename");
                    AppUtils.UserInfo.UserID = user.GetValue<string>("userid", "");
                    AppUtils.UserInfo.LoginUser = user;
                }
            };
        }

        public void Dispose() { }
    }
}
