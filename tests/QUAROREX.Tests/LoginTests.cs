using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace QUAROREX.Tests
{
    /// <summary>Signing in, first-run data and signing out (LoginController, ValidateCookieFilters, HomeController).</summary>
    public class LoginTests
    {
        [Fact]
        public void SignInSetsCookieAndTheDeskShowsTheUser()
        {
            var site = Site.Admin();
            Assert.NotNull(site.Cookies.GetCookies(new Uri(Site.Url))["User"]);
            Assert.Contains("欢迎，admin", site.Get("/Home/Main"));
        }

        [Fact]
        public void WrongPasswordAnswersZeroAndPagesNeedTheCookie()
        {
            Site.Admin();
            var site = new Site();
            Assert.Equal("0", site.Post("/Login/Login", ("LoginCode", "admin"), ("Password", "wrong")));
            var response = site.Send("/Home/Main");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/Login.aspx", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void FirstRunDataGivesAdminTheSystemMenus()
        {
            var site = Site.Admin();
            string menus = site.Get("/Menu/GetMenus");
            foreach (string url in new[] { "/Menu/Index", "/Department/Index", "/User/Index", "/WorkFlow/MyFlow", "/WorkFlow/ShowAllFlows" })
            {
                Assert.Contains("url:'" + url + "'", menus);
            }
            // the desk links the menus without submenus (the others head their submenus): each opens a page
            var parents = Regex.Matches(menus, "pid:(\\d+)").Select(m => m.Groups[1].Value).ToHashSet();
            foreach (Match menu in Regex.Matches(menus, "\\{id:(\\d+),[^}]*url:'([^']*)'").Where(m => !parents.Contains(m.Groups[1].Value)))
            {
                Assert.Equal(HttpStatusCode.OK, site.Send(menu.Groups[2].Value).StatusCode);
            }
        }

        [Fact]
        public void SignOutEndsTheSession()
        {
            var site = Site.Admin();
            Assert.Equal(HttpStatusCode.Redirect, site.Send("/Login/LoginOut").StatusCode);
            Assert.Equal("/Login.aspx", site.Send("/Home/Main").Headers.Location.OriginalString);
        }
    }
}
