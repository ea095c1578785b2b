/*
 * Appends timestamped lines to a per-day log file under the application's system directory,
 * creating the directory if it is missing. Each call opens the file, writes one line and closes
 * it.
 */
using System;
using System.IO;

namespace PayLib
{
    public class Log
    {
        public static string path = B2B_DbManger.AppUtils.SysDir;

        /// <summary>
        /// 打印提示性调试信息
        /// </summary>
        public static void WriteLog(string type, string className, string content)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Calls on the same day share one file named setdb_ plus that day, and the writer is
            // closed in finally even if writing fails.
            string FilePath = path + "/setdb_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            StreamWriter stream = File.AppendText(FilePath);
            try
            {
                string text = timeStr + " " + type + " " + className + ": " + content;
                stream.WriteLine(text);
            }
            finally
            {
                stream.Close();
            }
        }
    }
}
