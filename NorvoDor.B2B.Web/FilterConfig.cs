/*
 * Registers MVC's HandleErrorAttribute as a global filter for all controller actions.
 */
using System.Web.Mvc;

namespace NorvoDor.B2B.Web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
