/*
 * Renders the shared page fragments as child actions: header and navigation, logo, the right-side
 * QR and contact corner, the footer and the user-center head. Each one reads configuration or user
 * data from a business singleton into ViewBag or the model and then returns a view.
 * ChildActionOnly means each fragment can only be rendered from inside another view, not requested
 * by URL. The logo, right-side and footer outputs are cached for 3000 seconds, so configuration
 * changes appear in them only after the cache expires.
 */
using System.Web;
using System.Web.Mvc;
using NorvoDor.B2B.Web.ActionFilters;
using Carpa.Web.Script;

namespace NorvoDor.B2B.Web.Controllers
{
    [ActionFilters.UserAuthorize]
    public class SharedController : BaseController
    {
        /// <summary>
        /// 导航与顶部
        /// </summary>
        /// <param name="headertitle"></param>
        /// <param name="navcurrent">导航标识：默认为首页</param>
        /// <returns></returns>
        [ChildActionOnly]
        public ActionResult Header_Nav(int headertitle, int navcurrent = 1)
        {
            // navcurrent is 1 whenever the calling view omits it. Both it and headertitle pass
            // through to the partial view unchanged.
            Business.SharedBusiness sharedBusiness = Business.SharedBusiness.GetInstance();
           
            var hash = sharedBusiness.GetHeader_NavData();
            //topnav
            ViewData.Model = hash;
            //导航条
            ViewBag.Header_title = headertitle;

            ViewBag.Nav_Current = navcurrent;            
            return PartialView();
        }
        /// <summary>
        /// 网站LOGO
        /// </summary>
        /// <returns></returns>
        [ChildActionOnly, OutputCache(Duration = 3000)]
        public ActionResult Header_Logo()
        {
            Business.SharedBusiness sharedBusiness = Business.SharedBusiness.GetInstance();
            // GetValue with an empty-string default leaves ViewBag.Img empty when there is no logo
            // entry, so the view never sees a missing key.
            var hash = sharedBusiness.GetConfigSysImg();
            ViewBag.Img = hash.GetValue("logo", "");
            return PartialView();
        }
        /// <summary>
        /// 顶部LOGO及功能区
        /// </summary>
        /// <returns></returns>
        [ChildActionOnly]
        public ActionResult Header(int headertitle)
        {
            ViewBag.Header_title = headertitle;
            return PartialView();
        }
        /// <summary>
        /// 右侧浮动二维码
        /// </summary>
        /// <returns></returns>
        [ChildActionOnly, OutputCache(Duration = 3000)]
        public ActionResult Right_EwmTop()
        {
            Business.SharedBusiness sharedBusiness = Business.SharedBusiness.GetInstance();
            var hash = sharedBusiness.GetConfigSysImg();
            ViewBag.Img = hash.GetValue("wxno", "");
            // hash is reused for a second lookup. The image value was already copied into ViewBag,
            // so replacing the hash here loses nothing.
            hash = sharedBusiness.GetConfigData();
            ViewBag.QQ = hash.GetValue("b2bhotqq", "");
            return PartialView();
        }
        /// <summary>
        /// 底部版权及相关链接
        /// </summary>
        /// <returns></returns>
        [ChildActionOnly, OutputCache(Duration = 3000)]
        public ActionResult Footer()
        {
            Business.SharedBusiness sharedBusiness = Business.SharedBusiness.GetInstance();
            // The three footer entries each fall back to an empty string when missing. The cached
            // output keeps serving the old values for up to 3000 seconds.
            var hash = sharedBusiness.GetConfigData();          
            ViewBag.Tel = hash.GetValue("b2bhottel", "");
            ViewBag.CopyRight = hash.GetValue("b2brightinfo", "");
            ViewBag.LinkUrl = hash.GetValue("b2blinkurl", ""); 
            return PartialView();
        }

        /// <summary>
        /// 个人中心头部
        /// </summary>
        /// <returns></returns>
        [ChildActionOnly]
        public ActionResult UserHead()
        {
            // objdata and objdatacount become null when absent, so the view must handle null user
            // data. This action returns View() rather than PartialView(), so unlike the others it
            // goes through normal view layout handling.
            var hash = Business.UserCenterBusiness.GetInstance().GetUserInfo();
            IHashObject userInfo = hash.GetValue<IHashObject>("objdata", null);
            IHashObject userInfoCount = hash.GetValue<IHashObject>("objdatacount", null);
            ViewBag.UserInfo = userInfo;
            ViewBag.UserInfoCount = userInfoCount;
            return View();
        }

    }
}
