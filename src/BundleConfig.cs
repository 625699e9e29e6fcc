using System.Linq;
using System.Web;
using System.Web.Optimization;

namespace MVCMongo
{
    public class BundleConfig
    {
        // For more information on Bundling, visit http://go.microsoft.com/fwlink/?LinkId=254725
        public static void RegisterBundles(BundleCollection bundles)
        {
            // {version} matches the version number in the file name, so upgrading jQuery needs no
            // change here.
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-{version}.js"));

            bundles.Add(new ScriptBundle("~/bundles/jqueryui").Include(
                        "~/Scripts/jquery-ui-{version}.js"));

            // Wildcards pull in every matching unobtrusive and validate script, minified copies
            // being picked in release builds.
            bundles.Add(new ScriptBundle("~/bundles/jqueryval").Include(
                        "~/Scripts/jquery.unobtrusive*",
                        "~/Scripts/jquery.validate*"));

            // Use the development version of Modernizr to develop with and learn from. Then, when you're
            // ready for production, use the build tool at http://modernizr.com to pick only the tests you need.
            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                        "~/Scripts/modernizr-*"));

            // Bundle paths mirror the folder holding the CSS so relative image URLs inside the
            // stylesheets still resolve.
            bundles.Add(new StyleBundle("~/content/Front/css").Include("~/content/Front/site.css"));

            // Explicitly listed files render in this order, so jquery.ui.theme.css comes last and
            // overrides the widget styles.
            bundles.Add(new StyleBundle("~/content/Front/themes/base/css").Include(
                        "~/content/Front/themes/base/jquery.ui.core.css",
                        "~/content/Front/themes/base/jquery.ui.resizable.css",
                        "~/content/Front/themes/base/jquery.ui.selectable.css",
                        "~/content/Front/themes/base/jquery.ui.accordion.css",
                        "~/content/Front/themes/base/jquery.ui.autocomplete.css",
                        "~/content/Front/themes/base/jquery.ui.button.css",
                        "~/content/Front/themes/base/jquery.ui.dialog.css",
                        "~/content/Front/themes/base/jquery.ui.slider.css",
                        "~/content/Front/themes/base/jquery.ui.tabs.css",
                        "~/content/Front/themes/base/jquery.ui.datepicker.css",
                        "~/content/Front/themes/base/jquery.ui.progressbar.css",
                        "~/content/Front/themes/base/jquery.ui.theme.css"));
            // the ~/content/front should be capital since the browser is case sensitive

        }
    }
}
