/*
 * Maps URL patterns to MVC controllers and actions, tried in the order added so that the first
 * match wins.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace MVCMongo
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd resources bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // Fixed single-segment paths are placed before the Profile route, which would
            // otherwise take them as user names.
            routes.MapRoute("SubmitUrl", "SubmitUrl", new { controller = "Submit", action = "SubmitUrl", id = UrlParameter.Optional });
            routes.MapRoute("Submit", "Submit", new { controller = "Submit", action = "Index", id = UrlParameter.Optional });
            // The id default is optional, but categoryname has none, so both segments are needed:
            // b/5/news gives id 5 and categoryname news, while b/5 does not match here.
            routes.MapRoute("CategoryFeeds", "b/{id}/{categoryname}", new { controller = "Home", action = "Category", id = UrlParameter.Optional });
            routes.MapRoute("TagDetails", "btag/{id}/{tag}", new { controller = "Home", action = "TagDetails", id = UrlParameter.Optional });
            routes.MapRoute("Tags", "btag", new { controller = "Home", action = "Tags", id = UrlParameter.Optional });
            routes.MapRoute("SourceDetails", "bsource/{id}/{source}", new { controller = "Home", action = "SourceDetails", id = UrlParameter.Optional });
            routes.MapRoute("Sources", "sources", new { controller = "Home", action = "Sources", id = UrlParameter.Optional });
            routes.MapRoute("AllFeed", "AllFeeds", new { controller = "Home", action = "AllFeeds", id = UrlParameter.Optional });
            routes.MapRoute("ViewFeed", "Feed/{id}/{title}", new { controller = "Home", action = "FeedComment", id = UrlParameter.Optional });
            // Any other single-segment path lands here: /alice gives userName alice, and /Account
            // is also read as a user name rather than a controller; an empty path does not match
            // because userName has no default.
            routes.MapRoute("Profile", "{userName}", new { controller = "Profile", action = "Index", id = UrlParameter.Optional });
            // Reached for the empty path, which goes to Home/Index, and for paths of two or three
            // segments that no earlier route matched.
            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional } // Parameter defaults
            );
        }
    }
}
