using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using Carpa.Web.Script;
using NorvoDor.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace B2B.Tests
{
    /// <summary>
    /// The test database (B2B_DB, default b2b; the build writes it into the test config) and an
    /// HttpContext with a session, as the site has.
    /// </summary>
    public static class TestEnv
    {
        public static string Db { get { return Environment.GetEnvironmentVariable("B2B_DB") ?? "b2b"; } }
        public static string ConnectionString
        {
            get { return "Data Source=127.0.0.1;Port=3307;Initial Catalog=" + Db + ";User Id=b2b;Password=b2b;"; }
        }

        /// <summary>A fresh request with an empty session, as a new visitor has.</summary>
        public static HttpContext NewContext(string url = "http://127.0.0.1/")
        {
            Uri uri = new Uri(url);
            HttpContext context = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')),
                                                  new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            // Under Mono, System.Web turns the configuration over to the web host, which is not here:
            // the test assembly's own config file stays in force.
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            if (system != null && system.GetValue(null).GetType().Namespace == "System.Web.Configuration")
                system.SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
            return context;
        }

        /// <summary>Behind the registration check: a new request whose session user is set the way LoginData.DoLogin does.</summary>
        public static string LoginAs(string usercode = "test01")
        {
            NewContext();
            return SetSessionUser(usercode);
        }

        /// <summary>Sets the session user of the current request the way LoginData.DoLogin does.</summary>
        public static string SetSessionUser(string usercode)
        {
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
                return AppUtils.UserInfo.UserID;
            }
        }

        /// <summary>Runs SQL with named parameters (pairs of name, value) and gives the first row or null.</summary>
        public static IHashObject Row(string sql, params object[] nameValues)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                for (int i = 0; i + 1 < nameValues.Length; i += 2) db.AddParameter((string)nameValues[i], nameValues[i + 1]);
                return db.SelectFirstRow(sql);
            }
        }
    }
}
