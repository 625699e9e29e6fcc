// Stand-in for System.Web.Optimization, which no registry serves here. A bundle renders one tag
// for each file of the site that its patterns match ("{version}" stands for a version number and
// "*" for any text), in the order the patterns are given; nothing is combined or minified.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> patterns = new List<string>();

        public Bundle(string virtualPath)
        {
            this.Path = virtualPath;
        }

        public string Path { get; private set; }

        public Bundle Include(params string[] virtualPaths)
        {
            this.patterns.AddRange(virtualPaths);
            return this;
        }

        /// <summary>
        /// The virtual paths of the files that the patterns match.
        /// </summary>
        public IEnumerable<string> Files()
        {
            foreach (string pattern in this.patterns)
            {
                int slash = pattern.LastIndexOf('/');
                string folder = pattern.Substring(0, slash + 1);
                string physical = HostingEnvironment.MapPath(folder);
                if (physical == null || !Directory.Exists(physical))
                {
                    continue;
                }
                var regex = new Regex("^" + Regex.Escape(pattern.Substring(slash + 1)).Replace(@"\{version}", @"\d+(\.\d+)*").Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
                foreach (string file in Directory.GetFiles(physical).Select(f => System.IO.Path.GetFileName(f)).Where(f => regex.IsMatch(f)).OrderBy(f => f, StringComparer.Ordinal))
                {
                    yield return folder + file;
                }
            }
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath)
        {
        }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath)
        {
        }
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string virtualPath)
        {
            return this.FirstOrDefault(b => string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class BundleTable
    {
        public static readonly BundleCollection Bundles = new BundleCollection();
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Tags(paths, "<script src=\"{0}\"></script>");
        }

        internal static IHtmlString Tags(string[] paths, string format)
        {
            var html = new StringBuilder();
            foreach (string path in paths)
            {
                Bundle bundle = BundleTable.Bundles.GetBundleFor(path);
                // This stub always writes one tag per matched file and never the bundle's own
                // path, unlike System.Web.Optimization, which with optimizations enabled writes a
                // single tag for the bundle URL with a version query. A path that names no bundle
                // is written as given, after VirtualPathUtility.ToAbsolute resolves a leading "~".
                foreach (string file in bundle == null ? new[] { path } : bundle.Files())
                {
                    html.AppendLine(string.Format(format, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(file))));
                }
            }
            return new HtmlString(html.ToString());
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Scripts.Tags(paths, "<link href=\"{0}\" rel=\"stylesheet\" />");
        }
    }
}
