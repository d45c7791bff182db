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
            var cookie = site.Cookies.GetCookies(new Uri(Site.Url))["User"];
            Assert.True(cookie.HttpOnly);
            Assert.DoesNotContain("PassWord", cookie.Value);
            Assert.Contains("欢迎，admin", site.Get("/Home/Main"));
        }

        [Fact]
        public void WrongPasswordAnswersZeroAndPagesNeedTheCookie()
        {
            // Admin is user 1, and the signed cookie holds "ID=1&". Swapping only that part for
            // "ID=2&" leaves the rest intact, so the ID alone must make it fail.
            string signed = Site.Admin().Cookies.GetCookies(new Uri(Site.Url))["User"].Value;
            // a cookie that sign-in did not give, or whose ID was changed, signs nobody in
            foreach (string value in new[] { "ID=1", signed.Replace("ID=1&", "ID=2&") })
            {
                var other = new Site();
                other.Cookies.Add(new Uri(Site.Url), new Cookie("User", value));
                // Redirects are not followed (see Site), so Location shows where an unsigned
                // visitor is sent.
                Assert.Equal("/Login.aspx", other.Send("/Home/Main").Headers.Location?.OriginalString);
            }
            var site = new Site();
            // Sign-in answers "1" or "0" as plain text, not JSON.
            Assert.Equal("0", site.Post("/Login/Login", ("LoginCode", "admin"), ("Password", "wrong")));
            var response = site.Send("/Home/Main");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/Login.aspx", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void FirstRunDataGivesAdminTheSystemMenus()
        {
            // This first Site.Admin call runs InitData, once for the whole run.
            Site.Admin();
            new Site().Get("/Login/InitData");  // opened once more, it adds no second admin
            var site = Site.Admin();
            string menus = site.Get("/Menu/GetMenus");
            foreach (string url in new[] { "/Menu/Index", "/Department/Index", "/User/Index", "/WorkFlow/MyFlow", "/WorkFlow/ShowAllFlows" })
            {
                Assert.Contains("url:'" + url + "'", menus);
            }
            // the desk links the menus without submenus (the others head their submenus): each opens a page
            var parents = Regex.Matches(menus, "pid:(\\d+)").Select(m => m.Groups[1].Value).ToHashSet();
            // The pattern takes the id and url from the same braces, so menus without a url are
            // skipped.
            foreach (Match menu in Regex.Matches(menus, "\\{id:(\\d+),[^}]*url:'([^']*)'").Where(m => !parents.Contains(m.Groups[1].Value)))
            {
                // Nothing is redirected, so a page that bounces to sign-in fails here as 302.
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
