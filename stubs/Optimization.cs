// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization is not served here).
// Only what BundleConfig and the layout call: bundles are registered by virtual path, and
// Scripts.Render / Styles.Render write one tag for each included file that exists, unbundled.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public string Path { get; private set; }
        public List<string> Files { get; } = new List<string>();

        public Bundle(string virtualPath) { Path = virtualPath; }

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
        internal IHtmlString Render(string format, string[] paths)
        {
            // Unlike System.Web.Optimization, which can emit one bundle URL and renders
            // unregistered paths as plain URLs, this stub always writes one tag per existing file,
            // skips unregistered paths and doesn't expand {version}.
            var tags = from path in paths
                       from bundle in this.Where(b => b.Path == path)
                       from file in bundle.Files
                       where File.Exists(HostingEnvironment.MapPath(file))
                       select string.Format(format, VirtualPathUtility.ToAbsolute(file));
            return new HtmlString(string.Join("\n", tags));
        }
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTable.Bundles.Render("<script src=\"{0}\"></script>", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTable.Bundles.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
        }
    }
}
