/*
 * Reads per-user data from FileData\{key}.txt under the application base directory, optionally
 * deleting the file after reading, and reads a named cookie from the current request. GetUser
 * returns null for an empty key, a key with characters invalid in file names, or a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace Sylavio.OTO.FileData
{
    /// <summary>
    /// 用户文件存储：每个用户一个文件 FileData\{key}.txt，每行 名称=值
    /// </summary>
    public class FileData
    {
        public static string DataDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileData"); }
        }

        /// <summary>
        /// 读取用户信息，不存在返回null
        /// </summary>
        /// <param name="key">用户键</param>
        /// <param name="isRemove">读取后是否删除</param>
        public static Dictionary<string, object> GetUser(string key, bool isRemove)
        {
            if (string.IsNullOrEmpty(key) || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
            string file = Path.Combine(DataDir, key + ".txt");
            if (!File.Exists(file)) return null;
            Dictionary<string, object> user = new Dictionary<string, object>();
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int i = line.IndexOf('=');
                // Splits at the first '=', so a value may itself contain '='; lines without '=' or
                // starting with it are skipped, and a repeated name keeps its last value.
                if (i > 0) user[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            if (isRemove) File.Delete(file);
            return user;
        }
    }

    public class FileClientLog
    {
        /// <summary>
        /// 读取客户端Cookie，没有时返回null
        /// </summary>
        public static HttpCookie ReadClientKey(string cookieName)
        {
            HttpContext context = HttpContext.Current;
            if (context == null) return null;
            return context.Request.Cookies[cookieName];
        }
    }
}
