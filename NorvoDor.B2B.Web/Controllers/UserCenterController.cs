/*
 * Serves the signed-in user's personal center: address and province data for the index page, news
 * list and detail pages, and JSON endpoints for receiving info, addresses, password, head image
 * and areas. Most POST handlers share one shape. They start from a returndata/returnmessage object
 * and return it at once if IsLostSessionForJsonResult reports a lost login. They then read
 * Request.Params and reject missing required values with -1 and "参数错误！". Finally they hand a
 * HashObject of the values to UserCenterBusiness and send back whatever object it returns. Every
 * POST handler also carries an anti-forgery token check.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.Web.ActionFilters;
using NorvoDor.B2B.Web.Business;
using NorvoDor.Utils;
using System;
using System.Web;
using System.Web.Mvc;

namespace NorvoDor.B2B.Web.Controllers
{
    /// <summary>
    /// The filter is applied to the class, so every action here, view pages included, goes through
    /// UserAuthorize first.
    /// </summary>
    [UserAuthorize]
    public class UserCenterController : BaseController
    {



        /// <summary>
        /// 个人中心 首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // One business call returns both lists. A missing key yields null rather than an
            // error, so the view must cope with a null lstprov or lstaddr.
            IHashObject returnObj = UserCenterBusiness.GetInstance().GetUserAddrInfo();

            IHashObjectList lstprov = returnObj.GetValue<IHashObjectList>("lstprov",null);
            IHashObjectList lstaddr = returnObj.GetValue<IHashObjectList>("lstaddr", null);



            ViewBag.lstprov = lstprov;
            ViewBag.lstaddr = lstaddr; 

            return View();
        }


        /// <summary>
        /// 最新资讯
        /// </summary>
        /// <returns></returns>
        public ActionResult NoticeList()
        {
            // This action loads no rows and only starts the view at page 1 of 1. GetNewsList is
            // the endpoint that returns rows and page data.
            IHashObject pageinfo = new HashObject();
            pageinfo.Add("allpage", 1);
            pageinfo.Add("curpage", 1);
            ViewBag.PageInfo = pageinfo;
            


            return View();
        }


        /// <summary>
        /// 资讯详情
        /// </summary>
        /// <param name="id">资讯编号</param>
        /// <returns></returns>
        public ActionResult Notice(string id)
        {
            // A null or empty id sends the browser back to the list instead of looking up content.
            if (string.IsNullOrEmpty(id))
            {
                return RedirectToAction("NoticeList");
            }

            // The record goes to the view as returned. What News_GetContent gives back for an
            // unknown id decides what the page shows.
            IHashObject retObj = UserCenterBusiness.GetInstance().News_GetContent(id);

            ViewBag.info = retObj;

            return View();
        }


        //资讯详情
        public ActionResult latestInfoDetail()
        {
            // The id is read from Request.Params and, unlike in Notice, passed on without an empty
            // check.
            string newsid = Request.Params["id"];

            IHashObject retObj = UserCenterBusiness.GetInstance().News_GetContent(newsid);

            ViewBag.info = retObj;

            return View();
        }

        /// <summary>
        /// 资讯列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken(Order = 1)]
        public JsonResult GetNewsList()
        {
            // GetReturnObject builds the reply skeleton. Some handlers below use it, and others
            // build a new HashObject with returndata 0 and an empty message.
            IHashObject returnObj = AppUtils.ReturnObject.GetReturnObject("", null);

            // Paging and filter values come from HashPageParams. The 5 passed below is the page
            // size, and GetNewsList fills page by ref.
            IHashObject pars = HashPageParams();

            IHashObject page = new HashObject();
            IHashObjectList lst = UserCenterBusiness.GetInstance().GetNewsList(pars, 5, ref page);

            returnObj.Add("list", lst);
            returnObj.Add("page", page);

            // The reply is sent with the text/html content type rather than the default JSON one,
            // while [HttpPost] still limits the verb.
            return Json(returnObj, "text/html",JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 保存收货信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken(Order = 1)]
        public JsonResult Index_SaveRecInfo()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                // IsLostSessionForJsonResult fills returnObj by ref when the login is lost, so the
                // object is returned as it is.
                return Json(returnObj);
            }

            string recname = Request.Params["recname"]; 
            string recaddress = Request.Params["recaddress"]; 
            string rectel = Request.Params["rectel"]; 
            
            //判断传入参数
            if (string.IsNullOrEmpty(recname) || string.IsNullOrEmpty(recaddress) || string.IsNullOrEmpty(rectel))
            {
                // All three receiving fields are required, and any null or empty one stops the
                // request here with -1.
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "参数错误！";
                return Json(returnObj);
            } 

            IHashObject hashPars = new HashObject(); 
            hashPars["recname"] = recname;
            hashPars["recaddress"] = recaddress;
            hashPars["rectel"] = rectel;

            // The business result replaces returnObj entirely, so its returndata and returnmessage
            // are what the page receives.
            returnObj = UserCenterBusiness.GetInstance().UpdateRecInfo(hashPars);

          
            return Json(returnObj);
        }


        /// <summary>
        /// 保存地址
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken(Order = 1)]
        public JsonResult SaveRecAddr()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = AppUtils.ReturnObject.GetReturnObject("", null);

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }

            // Only name, phone and addr are checked below. recvid, chk, province, city and
            // district are forwarded as read, null included.
            string recvid = Request.Params["recvid"];
            string chk = Request.Params["chk"];
            string name = Request.Params["name"];
            string phone = Request.Params["phone"];

            string addr = Request.Params["addr"];
            //省
            string province = Request.Params["province"];
            //市
            string city = Request.Params["city"];
            //县(区)
            string district = Request.Params["district"];

            //判断传入参数
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(addr))
            {
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "参数错误！";
                return Json(returnObj);
            }


            IHashObject hashPars = new HashObject();
            hashPars["recvid"] = recvid;
            hashPars["chk"] = chk;
            hashPars["name"] = name;
            hashPars["phone"] = phone;
            hashPars["addr"] = addr;
            hashPars["province"] = province;
            hashPars["city"] = city;
            hashPars["district"] = district;


            // As in the other handlers, the result of SaveRecAddr replaces the prepared returnObj.
            returnObj = UserCenterBusiness.GetInstance().SaveRecAddr(hashPars);

           

            return Json(returnObj);
        }


        /// <summary>
        /// 保存修改密码
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult Index_SavePwd()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }

            string oldpwd = Request.Params["oldpwd"]; 
            string newpwd = Request.Params["newpwd"]; 

            //判断传入参数
            if ( string.IsNullOrEmpty(newpwd))
            {
                // Only newpwd is required. oldpwd is forwarded even when null or empty, so any
                // check of it is left to DoUpdatePwd.
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "参数错误！";
                return Json(returnObj);
            }


            IHashObject hashPars = new HashObject();
            hashPars["oldpwd"] = oldpwd;
            hashPars["newpwd"] = newpwd;

          
            returnObj = UserCenterBusiness.GetInstance().DoUpdatePwd(hashPars);

           

            return Json(returnObj);
        }


        //保存上传图片
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult FileUpload()
        { 
            IHashObject returnObj = AppUtils.ReturnObject.GetReturnObject("", null);


            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }
            
            //如果没有上传图片则直接返回
            if (Request.Files.Count==0)
            {
                // This is checked before the try block, so a request with no files never reaches
                // the upload code.
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "请选择上传的图片。";
                 
                return Json(returnObj);
            } 


            try
            {
                IHashObject hashPars = new HashObject();
                // The upload is tagged with the HeadImg image type, cast to int.
                hashPars.Add("type", (int)SysUtils.ImageType.HeadImg);
                returnObj = PayBusiness.GetInstance().FileUpload(hashPars, Request.Files);
                // The flow has two steps: the file is stored first, and only if that succeeds is
                // the user's head image updated. A failed upload result is returned unchanged.
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(returnObj))
                    return Json(returnObj, "text/html");

                IHashObject pars = new HashObject();

                // imagename is what gets saved as headimg, while imgurl is only passed back to the
                // page.
                string imagename = returnObj.GetValue<string>("imagename");//图片名
                string imgurl = returnObj.GetValue<string>("imgurl"); //图片路径 

                pars["headimg"] = imagename;//图片名
                returnObj = UserCenterBusiness.GetInstance().UpdateHeadImg(pars);

                // UpdateHeadImg replaces returnObj, so imgurl is copied onto its result here.
                returnObj.Add("imgurl", imgurl); 
            }
            catch (Exception e)
            {
                // Any exception, from either business call, is turned into -1 with the exception's
                // own message shown to the page.
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = e.Message;
            }
            // The reply uses text/html, as the early failure return inside the try does.
            return Json(returnObj, "text/html");
        }

        /// <summary>
        /// 地区
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetArea()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }

            // The id is forwarded without an empty check, and the GetArea result replaces
            // returnObj.
            string id = Request.Params["id"]; 

            IHashObject hashPars = new HashObject();
            hashPars["id"] = id; 

            returnObj = UserCenterBusiness.GetInstance().GetArea(hashPars);



            return Json(returnObj);
        }


        /// <summary>
        /// 设置默认地址
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken(Order = 1)]
        public JsonResult SetDefault()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = AppUtils.ReturnObject.GetReturnObject("", null);

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }

            string recvid = Request.Params["recvid"];
            
            //判断传入参数
            if ( string.IsNullOrEmpty(recvid))
            {
                // SetDefault and DelAddr both need recvid and reject a null or empty one before
                // calling the business layer.
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "参数错误！";
                return Json(returnObj);
            }

            IHashObject hashPars = new HashObject();
            hashPars["recvid"] = recvid;

            returnObj = UserCenterBusiness.GetInstance().SetDefault(hashPars);


            return Json(returnObj);
        }
        /// <summary>
        /// 删除地址
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken(Order = 1)]
        public JsonResult DelAddr()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }

            string recvid = Request.Params["recvid"];

            //判断传入参数
            if (string.IsNullOrEmpty(recvid))
            {
                // This is the same recvid rule as in SetDefault, with the same -1 reply.
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "参数错误！";
                return Json(returnObj);
            }

            IHashObject hashPars = new HashObject();
            hashPars["recvid"] = recvid;

            returnObj = UserCenterBusiness.GetInstance().DelAddr(hashPars);


            return Json(returnObj);
        }

        /// <summary>
        /// 地区
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetCityAndCountyArea()
        {
            //首先定义一个返回信息 returndata ：大于0成功 小于0 有错误  ； returnmessage 返回提示信息 会直接输出到页面
            IHashObject returnObj = AppUtils.ReturnObject.GetReturnObject("", null);

            //如果登录已失效 则返回错误提示

            if (IsLostSessionForJsonResult(ref returnObj))
            {
                return Json(returnObj);
            }

            // The whole parameter set is taken from HashPageParams instead of reading individual
            // fields, and none of it is validated here.
            IHashObject hashPars = HashPageParams(); 

            returnObj = UserCenterBusiness.GetInstance().GetCityAndCountyArea(hashPars);

            return Json(returnObj);
        }



    }
}
