/*
 * Drives the user center and news editor controllers as dealer test02, mostly through faked
 * controllers and in a few cases through the running site. The address tests read their results
 * back through the Index view's address list. The receiver, password and head picture tests change
 * test02's dealer row and set it back afterwards, so later tests see the seeded values. News
 * editing is guarded by a salted MD5 sign over the action, the author, the news id if there is
 * one, and the timestamp; Sign rebuilds that sign here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.VipBase;
using NorvoDor.B2B.Web.Controllers;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.Utils;
using B2B.Tests.Web;
using Xunit;

namespace B2B.Tests.UserCenter
{
    /// <summary>Jobs 11 and 13: user center (addresses, areas, receiver info, password, head picture, news) and the news editor.</summary>
    [Collection("site")]
    public class UserCenterTests
    {
        readonly SiteFixture site;
        public UserCenterTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Builds a controller over the current request with the given form fields, query values
        /// and uploaded files.
        /// </summary>
        static UserCenterController Uc(object form = null, object query = null, Fake.FakeFiles files = null) { return Fake.Controller<UserCenterController>(form, query, files); }
        static IHashObject Addr(int recvid)
        {
            // Reads addresses through the Index view, the way the page shows them; null means the
            // address is gone.
            foreach (IHashObject a in (IHashObjectList)((ViewResult)Uc().Index()).ViewBag.lstaddr)
                if (a.GetValue<int>("recvid", 0) == recvid) return a;
            return null;
        }
        /// <summary>
        /// The same salted hash the editor checks; callers join the action, author, news id if any
        /// and timestamp before hashing.
        /// </summary>
        static string Sign(string s) { return CharCrypt.Encrypt_MD5("SIGN_SALT_PREFIX" + s + "SIGN_SALT_SUFFIX"); }

        [Fact]
        public void Addresses_AddChangeSetDefaultDelete()
        {
            TestEnv.LoginAs("test02");
            // An empty recvid saves a new address and chk "1" makes it the default; the answer
            // carries the new recvid.
            int a = Fake.Json(Uc(new { recvid = "", chk = "1", name = "李娜", phone = "13900139002", addr = "文三路90号", province = "330000", city = "330100", district = "330106" }).SaveRecAddr()).GetValue<int>("recvid");
            // recvid "0" also means new; with no area codes and an empty chk, the address is saved
            // as non-default.
            int b = Fake.Json(Uc(new { recvid = "0", chk = "", name = "王芳", phone = "13700137000", addr = "中山路1号" }).SaveRecAddr()).GetValue<int>("recvid");
            // The area codes are turned into province, city and county names, which come before
            // the street.
            Assert.Equal("浙江省杭州市西湖区文三路90号", string.Concat(new[] { "proname", "cityname", "countyname", "recaddr" }.Select(k => Addr(a).GetValue<string>(k))));
            Assert.Equal(new[] { 1, 0 }, new[] { Addr(a).GetValue<int>("isdefault"), Addr(b).GetValue<int>("isdefault") });

            // Setting b as the default takes the flag off a, so only one address is the default.
            Assert.Equal(0, Fake.Json(Uc(new { recvid = b.ToString() }).SetDefault()).GetValue<int>("returndata"));
            Assert.Equal(new[] { 0, 1 }, new[] { Addr(a).GetValue<int>("isdefault"), Addr(b).GetValue<int>("isdefault") });

            // An existing recvid updates in place and answers with the same id; the new city and
            // county codes give new names.
            Assert.Equal(a, Fake.Json(Uc(new { recvid = a.ToString(), name = "李娜", phone = "13900139002", addr = "文二路1号", province = "330000", city = "330200", district = "330203" }).SaveRecAddr()).GetValue<int>("recvid"));
            Assert.Equal("宁波市海曙区文二路1号", Addr(a).GetValue<string>("cityname") + Addr(a).GetValue<string>("countyname") + Addr(a).GetValue<string>("recaddr"));

            // Deleting both addresses leaves test02's address list as it was.
            foreach (int id in new[] { a, b })
            {
                Assert.Equal(0, Fake.Json(Uc(new { recvid = id.ToString() }).DelAddr()).GetValue<int>("returndata"));
                Assert.Null(Addr(id));
            }
        }

        [Fact]
        public void AreaLookups_ProvincesCitiesCounties()
        {
            TestEnv.LoginAs("test02");
            // The province list comes with Index; GetArea gives the cities under a province code,
            // in the order asserted.
            Assert.Contains((IHashObjectList)((ViewResult)Uc().Index()).ViewBag.lstprov, p => p.GetValue<string>("areaname") == "浙江省");
            Assert.Equal(new[] { "杭州市", "宁波市" }, Fake.Json(Uc(new { id = "330000" }).GetArea()).GetValue<IHashObjectList>("objdata").Select(c => c.GetValue<string>("areaname")));
            // One call gives the cities of proid and the counties of cityid.
            IHashObject both = Fake.Json(Uc(new { proid = "440000", cityid = "440300" }).GetCityAndCountyArea());
            Assert.Equal(new[] { "广州市", "深圳市" }, both.GetValue<IHashObjectList>("lstcity").Select(c => c.GetValue<string>("areaname")));
            Assert.Equal(new[] { "福田区", "南山区" }, both.GetValue<IHashObjectList>("lstcounty").Select(c => c.GetValue<string>("areaname")));
        }

        [Fact]
        public void SaveRecInfo_ChangesTheDealersReceiver()
        {
            TestEnv.LoginAs("test02");
            // The receiver is stored on test02's dealer row, btypeid 1002, and is read back joined
            // into one string.
            Assert.Equal(0, Fake.Json(Uc(new { recname = "王芳", recaddress = "杭州市中山路1号", rectel = "13700137000" }).Index_SaveRecInfo()).GetValue<int>("returndata"));
            Assert.Equal("王芳杭州市中山路1号13700137000", TestEnv.Row("select concat(recname, recaddress, rectel) s from Btype where btypeid = '1002'").GetValue<string>("s"));
            // Puts the seeded receiver back for the other tests.
            Assert.Equal(0, Fake.Json(Uc(new { recname = "李娜", recaddress = "浙江省杭州市西湖区文三路90号", rectel = "13900139002" }).Index_SaveRecInfo()).GetValue<int>("returndata"));
        }

        [Fact]
        public void SavePwd_ChecksTheOldOne_LoginTakesTheNewOne()
        {
            TestEnv.LoginAs("test02");
            try
            {
                // A wrong old password is refused before anything changes.
                Assert.Equal("原密码错误！", Fake.Json(Uc(new { oldpwd = "wrong", newpwd = "uc-1" }).Index_SavePwd()).GetValue<string>("returnmessage"));
                Assert.Equal(0, Fake.Json(Uc(new { oldpwd = "654321", newpwd = "uc-1" }).Index_SavePwd()).GetValue<int>("returndata"));
                using (DbHelper db = AppUtils.CreateDbHelper())
                {
                    // The old password no longer logs in and the new one does; -1 is a refused
                    // login.
                    Assert.Equal(-1, LoginData.GetInstance().DoLogin(new HashObject(new[] { "username", "userpwd" }, "test02", "654321"), db).GetValue<int>("returndata"));
                    Assert.Equal(0, LoginData.GetInstance().DoLogin(new HashObject(new[] { "username", "userpwd" }, "test02", "uc-1"), db).GetValue<int>("returndata"));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so test02 keeps its usual password for the
                // other tests.
                Uc(new { oldpwd = "uc-1", newpwd = "654321" }).Index_SavePwd();
            }
            // The stored password is the MD5 of the plain text, so this shows the reset took
            // effect.
            Assert.Equal(CharCrypt.Encrypt_MD5("654321"), TestEnv.Row("select userpwd from Btype where btypeid = '1002'").GetValue<string>("userpwd"));
        }

        [Fact]
        public void FileUpload_StoresTheHeadPicture_PageShowsIt()
        {
            TestEnv.LoginAs("test02");
            // One byte over 1 MiB is refused with the too-large message.
            Assert.Equal("上传文件过大。", Fake.Json(Uc(new { a = "" }, files: new Fake.FakeFiles().Add("file", "big.png", "image/png", new byte[1024 * 1024 + 1])).FileUpload()).GetValue<string>("returnmessage"));
            // Four bytes form the upload; the stored file name is read from the dealer row
            // afterwards.
            IHashObject r = Fake.Json(Uc(new { a = "" }, files: new Fake.FakeFiles().Add("file", "head.png", "image/png", new byte[] { 137, 80, 78, 71 })).FileUpload());
            string name = TestEnv.Row("select headimg from Btype where btypeid = '1002'").GetValue<string>("headimg");
            // The file sits in HeadImg under the physical upload path and is served by name under
            // /UpLoadImg/HeadImg/.
            string file = Path.Combine(AppB2BSettings.SystemUrlPath_Physical, "HeadImg", name);
            try
            {
                Assert.Equal(0, r.GetValue<int>("returndata"));
                Assert.EndsWith("/UpLoadImg/HeadImg/" + name, r.GetValue<string>("imgurl"));
                Assert.True(name.EndsWith(".png") && File.Exists(file));
                // The rendered Index page must use the stored picture.
                Assert.Contains("/UpLoadImg/HeadImg/" + name + "\"", site.Get("UserCenter/Index", "test02").Value);
            }
            finally
            {
                // Removes the file and clears headimg, so later tests see no picture.
                File.Delete(file);
                TestEnv.Row("update Btype set headimg = '' where btypeid = '1002'");
            }
        }

        [Theory]
        [InlineData("SaveRecAddr", "参数错误！")]
        [InlineData("Index_SaveRecInfo", "参数错误！")]
        [InlineData("Index_SavePwd", "参数错误！")]
        [InlineData("SetDefault", "参数错误！")]
        [InlineData("DelAddr", "参数错误！")]
        [InlineData("FileUpload", "请选择上传的图片。")]
        [InlineData("GetArea", "用户登录信息已失效，请重新登录！")]
        public void EmptyFieldsOrNoUser_AreRefused(string action, string message)
        {
            // GetArea is checked on a request with no user; every other action runs for test02.
            if (action == "GetArea") TestEnv.NewContext(); else TestEnv.LoginAs("test02");
            // Looks the action up by name and calls it with a blank name and recvid; every action
            // must answer -1 with the message of its case.
            IHashObject r = Fake.Json((ActionResult)typeof(UserCenterController).GetMethod(action).Invoke(Uc(new { name = "", recvid = "", id = "0" }), null));
            Assert.Equal(-1, r.GetValue<int>("returndata"));
            Assert.Equal(message, r.GetValue<string>("returnmessage"));
        }

        [Fact]
        public void News_ListWithPagesAndOneItem()
        {
            TestEnv.LoginAs("test02");
            // The list pages five items at a time, so allpage is count / 5 rounded up; for
            // example, 12 items give (12 + 4) / 5 = 3 pages.
            int count = TestEnv.Row("select count(*) n from news").GetValue<int>("n");
            IHashObject r = Fake.Json(Uc(new { p = "2" }).GetNewsList());
            Assert.Equal(new[] { (count + 4) / 5, 2 }, new[] { r.GetValue<IHashObject>("page").GetValue<int>("allpage"), r.GetValue<IHashObject>("page").GetValue<int>("curpage") });
            // Page 2 holds the items after the first five, at most five of them.
            Assert.Equal(Math.Min(5, count - 5), r.GetValue<IHashObjectList>("list").Count);

            IHashObject first = Fake.Json(Uc(new { p = "1" }).GetNewsList()).GetValue<IHashObjectList>("list")[0];
            string id = first.GetValue<string>("newsid");
            Assert.Equal(first.GetValue<string>("title"), ((IHashObject)((ViewResult)Uc().Notice(id)).ViewBag.info).GetValue<string>("title"));
            // latestInfoDetail takes its id from the query string rather than the form.
            Assert.Equal(first.GetValue<string>("title"), ((IHashObject)((ViewResult)Uc(query: new { id }).latestInfoDetail()).ViewBag.info).GetValue<string>("title"));
            // An empty id sends the visitor elsewhere instead of rendering a page.
            Assert.IsType<RedirectToRouteResult>(Uc().Notice(""));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Umeditor_OpensTheFormOnlyWithTheRightSign(bool right)
        {
            TestEnv.NewContext();
            // Only the right case signs news id 2, the one asked for, while the wrong case signs
            // id 3; the right hash is lower-cased, so the check must accept lower-case hex.
            string sign = right ? Sign("edit" + "admin" + "2" + "1700000000").ToLower() : Sign("edit" + "admin" + "3" + "1700000000");
            string query = "action=edit&author=admin&newsid=2&timestamp=1700000000&sign=" + sign;
            ViewResult v = (ViewResult)Fake.Controller<EditorController>(query: new { action = "edit", author = "admin", newsid = "2", timestamp = "1700000000", sign }).umeditor();
            // mtrue is 1 when the sign matches and 0 otherwise; the news item is loaded either
            // way.
            Assert.Equal(right ? 1 : 0, (int)v.ViewBag.mtrue);
            Assert.Equal(TestEnv.Row("select title from news where newsid = 2").GetValue<string>("title"), ((IHashObject)v.ViewBag.info).GetValue<string>("title"));
            // A null user fetches the page without logging in; a wrong sign renders the refusal
            // element instead of the form.
            var page = site.Get("Editor/umeditor?" + query, null);
            Assert.Equal(HttpStatusCode.OK, page.Key);
            Assert.Contains(right ? "action=\"/Editor/Save\"" : "id=\"refuse\"", page.Value);
        }

        [Fact]
        public void EditorSave_WithTheEditorsSign_AddsAndChangesNews_TitleRequired()
        {
            TestEnv.NewContext();
            try
            {
                // Posts straight to Editor/Save without a page token; an add sign has no news id
                // in it.
                using (HttpClient client = site.Client(null))
                    Assert.Contains("保存成功！", client.PostAsync("Editor/Save", new FormUrlEncodedContent(new Dictionary<string, string> { { "newsid", "" }, { "author", "uc-test" }, { "title", "UC资讯" }, { "content", "<p>a</p>" },
                        { "action", "add" }, { "timestamp", "1700000000" }, { "sign", Sign("add" + "uc-test" + "1700000000") } })).Result.Content.ReadAsStringAsync().Result);
                // The author tag finds the item just added, and its id goes into the edit sign.
                string id = TestEnv.Row("select newsid from news where author = 'uc-test'").GetValue<string>("newsid");
                string sign = Sign("edit" + "uc-test" + id + "1700000000");
                Assert.Equal(0, Fake.Json(Fake.Controller<EditorController>(new { newsid = id, author = "uc-test", title = "UC资讯2", content = "<p>b</p>", action = "edit", timestamp = "1700000000", sign }).Save()).GetValue<int>("returndata"));
                // Without action, timestamp and sign the save is refused; the check below shows
                // the content is still what the edit saved.
                Assert.Equal("签名错误，无权编辑资讯。", Fake.Json(Fake.Controller<EditorController>(new { newsid = id, author = "uc-test", title = "UC资讯3", content = "<p>c</p>" }).Save()).GetValue<string>("returnmessage"));
                Assert.Equal("UC资讯2<p>b</p>", TestEnv.Row("select concat(title, content) s from news where newsid = @id", "@id", id).GetValue<string>("s"));
                // A right sign does not get past an empty title.
                Assert.Equal("请输入标题！", Fake.Json(Fake.Controller<EditorController>(new { newsid = id, author = "uc-test", title = "", action = "edit", timestamp = "1700000000", sign }).Save()).GetValue<string>("returnmessage"));
            }
            finally
            {
                // Removes every item this test added, whether or not the test passed.
                TestEnv.Row("delete from news where author = 'uc-test'");
            }
        }

        [Fact]
        public void SitePost_WithThePagesToken_AnswersTheAreaLookup()
        {
            using (HttpClient client = site.Client("test02"))
            {
                // A first visit sets the antiforgery cookie; under Mono a page with several forms and no
                // cookie yet pairs only its last token with the cookie it sends.
                client.GetStringAsync("UserCenter/Index").Wait();
                // The posted token comes from the Index page's GetArea form, and the answer holds
                // the cities of that province code.
                Assert.Contains("杭州市", SiteFixture.PostForm(client, "UserCenter/Index", "UserCenter/GetArea", new Dictionary<string, string> { { "id", "330000" } }));
            }
        }

        [Theory]
        [InlineData("UserCenter/Index", "action=\"/UserCenter/SaveRecAddr\"")]
        [InlineData("UserCenter/NoticeList", "action=\"/UserCenter/GetNewsList\"")]
        [InlineData("UserCenter/Notice/1", "2025春季订货会通知")]
        [InlineData("UserCenter/latestInfoDetail?id=1", "2025春季订货会通知")]
        public void Pages_Render(string path, string part)
        {
            // Each page is rendered for test02; the expected part is either a form action or a
            // seeded news title.
            var page = site.Get(path, "test02");
            Assert.Equal(HttpStatusCode.OK, page.Key);
            Assert.Contains(part, page.Value);
        }
    }
}
