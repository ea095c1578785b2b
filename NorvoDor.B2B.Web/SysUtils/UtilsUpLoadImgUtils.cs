/*
 * Builds URLs for uploaded images and saves posted images, using the same layout as
 * UpLoadImgUtils. URLs follow {site root}/UpLoadImg/{type}/{name}, and files are written to the
 * matching folder under the base directory. SaveImage returns returndata 0, or -1 with a message;
 * on success it adds only the generated filename, which GetVisitImage turns back into a URL given
 * the same type.
 */
using System;
using Carpa.Web.Script;
using System.Web;
using System.IO;

namespace NorvoDor.B2B.Web.SysUtils
{
    /// <summary>
    /// 图片工共操作服务类
    /// </summary>
    public class UtilsUpLoadImgUtils
    {
        /// <summary>
        /// 获取图片信息
        /// </summary>
        public static string GetVisitImage(string imgname, ImageType type)
        {
            string filename = string.Empty;
            // An empty name yields an empty string, not a placeholder image.
            if (string.IsNullOrEmpty(imgname)) return filename;
            filename = string.Format("{0}/UpLoadImg/{1}/{2}", AppB2BSettings.SystemUrlPath, type, imgname);
            return filename;
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="FileInfo"></param>
        /// <returns></returns>
        public static IHashObject SaveImage(HttpPostedFileBase FileInfo, ImageType type)
        {
            IHashObject backs = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            //文件的有效性验证
            if (FileInfo.ContentLength == 0)
            {
                backs["returndata"] = -1;
                backs["returnmessage"] = "上传的文件不存在或没有内容。";
                return backs;
            }
            // Files over 1,048,576 bytes are rejected; exactly 1 MB is allowed.
            if (FileInfo.ContentLength > 1 * 1024 * 1024)
            {
                backs["returndata"] = -1;
                backs["returnmessage"] = "上传文件过大。";
                return backs;
            }
            //limit types
            string ext = System.IO.Path.GetExtension(FileInfo.FileName).ToUpper();
            // The check is case-insensitive through ToUpper: .jpg and .PNG pass, while .jpeg is
            // rejected.
            if (ext != ".PNG" && ext != ".JPG")
            {
                backs["returndata"] = -1;
                backs["returnmessage"] = "上传的文件为非.png或.JPG文件。";
                return backs;
            }

            //创建文件目录
            string path = string.Format("{0}\\{1}\\", AppB2BSettings.SystemUrlPath_Physical, type);
            try
            {
                LogUtils.LogToTxt("图片上传开始");
                // The type's folder is created on first use so SaveAs has a place to write.
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
                //生成文件名
                string extension = FileInfo.FileName.Substring(FileInfo.FileName.LastIndexOf('.'));
                // The extension check guarantees a dot for the substring. The GUID name keeps
                // uploads from overwriting each other.
                string fileName = Guid.NewGuid().ToString() + extension;
                LogUtils.LogToTxt("图片上传新名称：" + path + fileName);
                //保存文件到磁盘
                FileInfo.SaveAs(path + fileName);
                //返回信息
                backs["filename"] = fileName;
            }
            catch (Exception e)
            {
                // Exceptions become a -1 result, so callers only need to read returndata and
                // returnmessage.
                LogUtils.LogToTxt("图片上传失败，原因：" + e.Message);
                backs["returndata"] = -1;
                backs["returnmessage"] = "图片上传失败，原因：" + e.Message;
                return backs;
            }
            return backs;
        }
    }
}
