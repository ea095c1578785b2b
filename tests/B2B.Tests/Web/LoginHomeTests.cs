/*
 * Checks login, logout and the home page in two ways: over HTTP against the running site copy
 * shared through the "site" collection, and in-process through the data layer and controllers. The
 * HTTP cases choose whether a dealer header is sent, so a page either loads for that dealer or
 * meets the login redirect. The in-process cases set up the ambient session through TestEnv before
 * acting.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.VipBase;
using NorvoDor.B2B.Web.Controllers;
using NorvoDor.Utils;
using Xunit;

namespace B2B.Tests.Web
{
    /// <summary>Jobs 1, 2 and 12: login, logout, home page, shared page parts.</summary>
    [Collection("site")]
    public class LoginHomeTests
    {
        readonly SiteFixture site;
        public LoginHomeTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void LoginPage_RendersItsForm()
        {
            // A null usercode sends no dealer header, so the page is fetched as by a visitor.
            var page = site.Get("Login/Index", null);
            Assert.Equal(HttpStatusCode.OK, page.Key);
            Assert.Contains("action=\"/Login/Index_DoLogin\"", page.Value);
            Assert.Contains("__RequestVerificationToken", page.Value);
        }

        [Theory]
        [InlineData("test01", "123456", "注册码错误")]
        [InlineData("", "123456", "请传入正确参数！")]
        public void LoginPost_IsAnsweredByTheRegistrationCheck(string name, string pwd, string message)
        {
            // PostForm loads the login page first in the same client, so the antiforgery cookie
            // and the hidden token match. Neither post gets through, and both answer with
            // returndata -1.
            using (HttpClient client = site.Client(null))
            {
                string json = SiteFixture.PostForm(client, "Login/Index", "Login/Index_DoLogin",
                    new Dictionary<string, string> { { "loginname", name }, { "loginpwd", pwd } });
                Assert.Contains(message, json);
                Assert.Contains("\"returndata\":-1", json);
            }
        }

        [Fact]
        public void PagesBehindLogin_RedirectToLoginWithoutSessionUser()
        {
            var page = site.Get("Home/Index", null);
            // The redirect shows up as a status because the client does not follow redirects.
            Assert.Equal(HttpStatusCode.Redirect, page.Key);
        }

        [Theory]
        [InlineData("123456", 0)]
        [InlineData("wrong", -1)]
        public void DoLogin_ChecksThePassword(string pwd, int returndata)
        {
            TestEnv.NewContext();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                // Success (0) must store the dealer's ID "1001" as the session user, and failure
                // (-1) must leave it empty.
                IHashObject ret = LoginData.GetInstance().DoLogin(new HashObject(new[] { "username", "userpwd" }, "test01", pwd), db);
                Assert.Equal(returndata, ret.GetValue<int>("returndata"));
                Assert.Equal(returndata == 0 ? "1001" : "", AppUtils.UserInfo.UserID ?? "");
            }
        }

        [Fact]
        public void HomeIndex_ShowsSlidesNewsAndGoods_LogoutClearsUser()
        {
            TestEnv.LoginAs();
            IHashObject model = (IHashObject)((ViewResult)Fake.Controller<HomeController>().Index()).Model;
            // The key is spelt "silde" as the controller sets it, and exactly three slides are
            // expected.
            Assert.Equal(3, model.GetValue<IHashObjectList>("silde").Count);
            Assert.NotEmpty(model.GetValue<IHashObjectList>("news"));
            foreach (string key in new[] { "hotgoods", "newgoods", "cxgoods" })
                Assert.NotEmpty(model.GetValue<IHashObjectList>(key));
            Assert.NotEmpty(model.GetValue<IHashObject>("typeonegoods").GetValue<IHashObjectList>("list"));
            Assert.False(string.IsNullOrEmpty(model.GetValue<IHashObject>("typetwogoods").GetValue<string>("typename")));

            // Logout answers with a redirect and clears the user that LoginAs set.
            Assert.IsType<RedirectToRouteResult>(Fake.Controller<LoginController>().UserLoginOut());
            Assert.True(string.IsNullOrEmpty(AppUtils.UserInfo.UserID));
        }

        [Fact]
        public void HomePage_RendersWithEverySharedPart()
        {
            // The default usercode sends the dealer header, so the page renders instead of
            // redirecting.
            var page = site.Get("Home/Index");
            Assert.Equal(HttpStatusCode.OK, page.Key);
            foreach (string part in new[] { "id=\"header\"", "id=\"logo\"", "id=\"nav\"", "id=\"slide\"", "id=\"ewm\"", "id=\"footer\"", "男装", "热销商品" })
                Assert.Contains(part, page.Value);
        }
    }
}
