/*
 * Registers script and style bundles with ASP.NET optimization so that views can request several
 * files through one virtual path, such as "~/bundles/jquery" or "~/Content/css".
 */
using System.Web;
using System.Web.Optimization;
namespace QUAROREX.WebSite
{
    public class BundleConfig
    {
        // For more information on bundling, visit http://go.microsoft.com/fwlink/?LinkId=254725
        public static void RegisterBundles(BundleCollection bundles)
        {
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/libui/jquery/jquery.js",
                        "~/Scripts/libui/jquery.cookie.js"));
            // Files within a bundle are emitted in the order listed, so json2.js comes before the
            // UI library script.
            bundles.Add(new ScriptBundle("~/bundles/libui").Include(
                        "~/Scripts/libui/json2.js",
                        "~/Scripts/libui/ligerUI/js/ligerui.all.js"));

            bundles.Add(new StyleBundle("~/Content/css").Include("~/Content/Site.css"));
            bundles.Add(new StyleBundle("~/Content/libui").Include("~/Content/skins/Aqua/css/ligerui-all.css"));
        }
    }
}
