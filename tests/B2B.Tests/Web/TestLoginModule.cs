using System.Web;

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
                TestEnv.SetSessionUser(usercode);
            };
        }

        public void Dispose() { }
    }
}
