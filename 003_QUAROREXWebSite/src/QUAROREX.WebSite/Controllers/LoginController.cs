/*
 * Signs users in and out using an HTTP-only "User" cookie that the other controllers read. Login
 * asks the user service for matching accounts. On exactly one match it writes the cookie with the
 * ID, login code, a forms-auth encrypted ticket for the ID, the user ID and a URL-encoded name,
 * and returns "1". It returns "-1" for several matches, "0" for none, or the exception text on
 * failure. LoginOut expires the cookie, and InitData runs the service's data initialization and
 * logs any failure.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using log4net;
using Newtonsoft.Json;
using QUAROREX.Tool.ExcelHelper;
using QUAROREX.Tool;
using QUAROREX.Model;
using QUAROREX.Service.Service;
using QUAROREX.Service.IService;
using System.Collections;

namespace QUAROREX.WebSite.Controllers
{
    public class LoginController : Controller
    {
        #region 初始化属性

        private IUserService _UserService;

        private ILog log = LogManager.GetLogger(typeof(LoginController));

        /// <summary>
        /// Property injection: Login and InitData both fail with NullReferenceException if this is
        /// never set.
        /// </summary>
        public IUserService UserService { get { return _UserService; } set { _UserService = value; } }


        #endregion

        public string Login(String LoginCode, String Password)
        {
            try
            {
                IList results = UserService.Login(LoginCode, Password);
                if (results.Count > 0)
                {
                    if (results.Count == 1)
                    {
                        User user = (User)results[0];
                        HttpCookie cookie = new HttpCookie("User");
                        // DateTime.MinValue leaves the expiry unset, which makes this a session
                        // cookie that the browser drops when it closes.
                        cookie.Expires = DateTime.MinValue;
                        cookie.HttpOnly = true;
                        cookie.Values.Add("ID", user.ID.ToString());
                        cookie.Values.Add("LoginCode", user.LoginCode);
                        // The ticket's name is the user ID string; false makes it non-persistent,
                        // and 0 is its version number.
                        cookie.Values.Add("Sign", FormsAuthentication.Encrypt(new FormsAuthenticationTicket(user.ID.ToString(), false, 0)));//签名，ValidateCookieFilters 据此验证 ID
                        cookie.Values.Add("UserID", user.UserID);
                        // The name is URL-encoded as UTF-8 so that non-ASCII characters can be
                        // stored in a cookie value.
                        cookie.Values.Add("Name", HttpUtility.UrlEncode(user.Name, System.Text.Encoding.GetEncoding("UTF-8")));
                        Response.Cookies.Add(cookie);
                        return "1";
                    }
                    else
                    {
                        return "-1";
                    }
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception ex)
            {
                // Exception text becomes the response body, so callers have to treat anything
                // other than "1", "0" or "-1" as an error.
                return ex.Message;
            }
        }


        public ActionResult LoginOut()
        {
            if (Request.Cookies["User"] != null)
            {
                HttpCookie user = Request.Cookies["User"];
                // An expiry one hour in the past makes the browser delete the cookie once it is
                // sent back under the same name.
                user.Expires = DateTime.Now.AddHours(-1);
                Response.Cookies.Add(user);
            }
            return Redirect("../Login.aspx"); //用相对路径进行跳转
        }


        public ActionResult InitData()
        {

            try
            {
                UserService.initData();
            }
            catch (Exception ex)
            {
                // Failures are logged only, and the view renders either way.
                log.Error("初始化错误:" + ex.Message);
            }
            return View();
        }
    }
}
