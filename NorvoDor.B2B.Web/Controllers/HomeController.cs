using System.Web.Mvc;
using NorvoDor.B2B.Web.ActionFilters;
using NorvoDor.B2B.Web.Business;

namespace NorvoDor.B2B.Web.Controllers
{
    /// <summary>
    /// 首页：轮播图(silde)、公告、热销、新品、促销商品及两个分类商品
    /// </summary>
    [UserAuthorize]
    public class HomeController : BaseController
    {
        public ActionResult Index()
        {
            ViewData.Model = HomeBusiness.GetInstance().GetHomeData();
            return View();
        }
    }
}
