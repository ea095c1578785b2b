/*
 * Appends timestamped lines to one text file per day in a log folder under the application base
 * directory. A static lock keeps writers in this process from interleaving, and any failure,
 * including creating the folder, is swallowed so logging never throws.
 */
using System;
using System.IO;

namespace NorvoDor
{
    /// <summary>
    /// 文本日志：每天一个文件 log\yyyy-MM-dd.txt
    /// </summary>
    public static class LogUtils
    {
        static readonly object locker = new object();

        public static void LogToTxt(string msg)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                lock (locker)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                //日志写入失败不影响业务
            }
        }
    }
}
