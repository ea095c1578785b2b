/*
 * Maps URLs to controller actions and ignores .axd handler paths. For example,
 * /ReturnGoods/OrderEdit/R1 calls OrderEdit with id "R1", and / calls Home's Index.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace NorvoDor.B2B.Web
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
