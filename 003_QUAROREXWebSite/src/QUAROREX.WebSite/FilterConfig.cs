/*
 * Registers global MVC filters that run on every action: the standard error handler, then the
 * cookie-validation filter.
 */
using System.Web;
using System.Web.Mvc;

namespace QUAROREX.WebSite
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            //登录验证
            filters.Add(new Filters.ValidateCookieFilters());
        }
    }
}
