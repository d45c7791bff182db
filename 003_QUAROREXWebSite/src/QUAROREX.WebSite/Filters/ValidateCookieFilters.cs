/*
 * Gates MVC actions on a "User" cookie: before an action of any controller other than Login runs,
 * the request is redirected to /Login.aspx unless the cookie holds a non-empty ID and a Sign value
 * that decrypts to a forms authentication ticket named with that same ID. The other three hooks do
 * nothing.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace QUAROREX.WebSite.Filters
{  
    public class ValidateCookieFilters : ActionFilterAttribute
    {
        /// <summary>
        /// 在执行Action方法之后由ASP.NET MVC框架调用
        /// </summary>
        /// <param name="filterContext">过滤器上下文，请自行了解其中内容</param>
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
        }

        /// <summary>
        /// 在执行Action方法之前由ASP.NET MVC框架调用
        /// </summary>
        /// <param name="filterContext">过滤器上下文，请自行了解其中内容</param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ValidateCookieFilters));

            //登录页面无需验证
            if (filterContext.RouteData.Values["controller"].ToString() == "Login")
            {
                // Leaving Result unset lets Login actions run, so the login page stays reachable
                // without a cookie.
                return;
            }
            HttpCookie user = filterContext.HttpContext.Request.Cookies["User"];
            //验证cookie
            if (user == null)
            {
                // Setting Result during OnActionExecuting keeps the action from running and sends
                // this redirect instead.
                filterContext.Result = new RedirectResult("/Login.aspx");
            }
            else
            {
                if (user["ID"] == null)
                {
                    filterContext.Result = new RedirectResult("/Login.aspx");
                }
                if (user["ID"] == "")
                {
                    filterContext.Result = new RedirectResult("/Login.aspx");
                }
                //验证签名：cookie 中的 ID 须是登录时签发的
                FormsAuthenticationTicket ticket = null;
                // Decrypt throws on a missing, empty or malformed Sign; catching it leaves ticket
                // null, so the next check redirects.
                try { ticket = FormsAuthentication.Decrypt(user["Sign"]); } catch (System.Exception) { }
                // A client who edits ID without a Sign issued for that exact value fails here.
                if (ticket == null || ticket.Name != user["ID"])
                {
                    filterContext.Result = new RedirectResult("/Login.aspx");
                }
            }

        }

        /// <summary>
        /// 在执行ActionResult之后由ASP.NET MVC框架调用
        /// </summary>
        /// <param name="filterContext">过滤器上下文，请自行了解其中内容</param>
        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
        }

        /// <summary>
        /// 在执行ActionResult之前由ASP.NET MVC框架调用
        /// </summary>
        /// <param name="filterContext">过滤器上下文，请自行了解其中内容</param>
        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
        }
    }
}
