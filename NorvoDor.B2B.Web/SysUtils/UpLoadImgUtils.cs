/*
 * Turns stored image names into URLs under the site's UpLoadImg folder and saves posted images
 * there. Each ImageType value names its own subfolder, both in the URL and on disk. A file saved
 * by SaveImage with a given type is found again by GetImage with the same type and the returned
 * filename. SaveImage reports its outcome in a hash object instead of throwing: returndata is 0
 * for success, or -1 with a message in returnmessage.
 */
using System;
using System.Web.Mvc;
using System.Web;
using Carpa.Web.Script;
using System.IO;

namespace NorvoDor.B2B.Web.SysUtils
{
    /// <summary>
    /// 公共图片工具类
    /// </summary>
    public class UpLoadImgUtils
    {
        /// <summary>
        /// 获取图片信息完整的路径地址
        /// </summary>
        /// <param name="headimg"></param>
        /// <returns></returns>
        public static string GetHeadImage(string headimg)
        {
            string filename = string.Empty;
            // Without a head image the user gets a fixed default avatar instead of an empty
            // string.
            if (string.IsNullOrEmpty(headimg))
                filename = AppB2BSettings.SystemUrlPath + "/ViewStatic/images/sl11.png";
            else
            {
                // The enum formats as its member name, giving {site
                // root}/UpLoadImg/HeadImg/{name}.
                filename = string.Format("{0}/UpLoadImg/{1}/{2}", AppB2BSettings.SystemUrlPath, ImageType.HeadImg, headimg);
            }
            return filename;
        }

        /// <summary>
        /// 获取图片信息
        /// </summary>
        public static string GetImage(string imgname, ImageType type)
        {
            string filename = string.Empty;
            // Unlike GetHeadImage, an empty name returns an empty string, which callers must
            // handle.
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
            // The limit is 1 MB: 1,048,576 bytes passes, and one byte more is rejected.
            if (FileInfo.ContentLength > 1 * 1024 * 1024)
            {
                backs["returndata"] = -1;
                backs["returnmessage"] = "上传文件过大。";
                return backs;
            }
            //limit types
            string ext = Path.GetExtension(FileInfo.FileName).ToUpper();
            // Uppercasing makes the check case-insensitive, so .png and .Jpg pass but .jpeg and
            // .gif are rejected.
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
                // The physical folder mirrors the URL layout (base directory\UpLoadImg\{type}\)
                // and is created on the first upload of that type.
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
                //生成文件名
                string extension = FileInfo.FileName.Substring(FileInfo.FileName.LastIndexOf('.'));
                // The extension check guarantees a dot, so the substring keeps the client's
                // extension in its original case. The GUID name replaces the client's file name so
                // uploads don't overwrite each other.
                string fileName = Guid.NewGuid().ToString() + extension;
                LogUtils.LogToTxt("图片上传新名称：" + path + fileName);
                //保存文件到磁盘
                FileInfo.SaveAs(path + fileName);
                //返回信息
                backs["filename"] = fileName;
                // On success the result also carries the folder; only the filename is needed later
                // by GetImage.
                backs["filepath"] = path;
            }
            catch (Exception e)
            {
                // Any exception from creating the folder or saving is logged and turned into a -1
                // result instead of propagating.
                LogUtils.LogToTxt("图片上传失败，原因：" + e.Message);
                backs["returndata"] = -1;
                backs["returnmessage"] = "图片上传失败，原因：" + e.Message;
                return backs;
            }
            return backs;
        }
    }
}
