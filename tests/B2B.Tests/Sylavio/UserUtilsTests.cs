/*
 * Tests UserUtils' per-key user lookup. A user is either loaded from a text file in the data
 * directory or added directly, and is then answered from HttpRuntime.Cache until it is removed.
 * The static constructor prepares the cache so it works outside a hosted site.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using Sylavio.OTO.DataStorage;
using Xunit;

namespace B2B.Tests.Sylavio
{
    public class UserUtilsTests
    {
        static UserUtilsTests()
        {
            // Mono's Cache asks web.config whether expiry is off, which fails outside a hosted site: answer it here.
            FieldInfo disable = typeof(System.Web.Caching.Cache).GetField("disableExpiration", BindingFlags.NonPublic | BindingFlags.Instance);
            // When the field is missing, nothing is set.
            if (disable != null) disable.SetValue(HttpRuntime.Cache, (bool?)false);
        }

        [Fact]
        public void User_FoundInFile_ThenServedFromCache()
        {
            TestEnv.NewContext();
            string key = "u" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(global::Sylavio.OTO.FileData.FileData.DataDir, key + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, new[] { "AcntID=A01", "DBString=Server=db;Database=erp" });
            Assert.Equal(key, UserUtils.GetUserID(key));
            // The file is deleted before the getters run, so their answers must come from the
            // cache.
            File.Delete(file);
            // Fields absent from the file read as biz 1 and whs 0, and the plug id equals the
            // account id.
            Assert.Equal("A01|1|A01|0|Server=db;Database=erp", string.Join("|", UserUtils.GetAcntID(key),
                UserUtils.GetBizID(key), UserUtils.GetPlugID(key), UserUtils.GetWhsID(key), UserUtils.GetDBCon(key)));
            // Removing drops the cached user, and with the file gone the user cannot be loaded
            // again.
            UserUtils.Remove(key);
            Assert.Null(UserUtils.GetUser(key));
        }

        [Fact]
        public void AddedUser_ServedFromCache()
        {
            TestEnv.NewContext();
            string key = "u" + Guid.NewGuid().ToString("N");
            // The constructor order is userid, bizid, acntid, plugid, whsid, dbcon, as the
            // assertion below maps them.
            UserUtils.Add(key, new UserLogin("u1", "b1", "a1", "p1", "w1", "db1"));
            Assert.Equal("u1|b1|a1|p1|w1|db1", string.Join("|", UserUtils.GetUserID(key), UserUtils.GetBizID(key),
                UserUtils.GetAcntID(key), UserUtils.GetPlugID(key), UserUtils.GetWhsID(key), UserUtils.GetDBCon(key)));
        }

        [Fact]
        public void UnknownKey_GivesEmptyAndNull()
        {
            TestEnv.NewContext();
            Assert.Null(UserUtils.GetUser("nobody"));
            // For an unknown key, each getter gives an empty string rather than null.
            Assert.All(new Func<string, string>[] { UserUtils.GetUserID, UserUtils.GetBizID, UserUtils.GetAcntID,
                UserUtils.GetDBCon, UserUtils.GetPlugID, UserUtils.GetWhsID }, get => Assert.Equal("", get("nobody")));
        }
    }
}
