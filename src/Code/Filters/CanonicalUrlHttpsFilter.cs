using System;
using System.Web.Mvc;

namespace MVCMongo.Code.Filters
{
    /// <summary>
    /// Runs before each action; AJAX requests, requests without a URL and loopback requests are
    /// left untouched.
    /// </summary>
    public class CanonicalUrlHttpsFilter : IActionFilter
    {
        public void OnActionExecuting(System.Web.Mvc.ActionExecutingContext filterContext)
        {
            var httpContext = filterContext.RequestContext.HttpContext;

            var request = httpContext.Request;

            var url = new UriBuilder(request.Url);

            //do not redirect in case of AJAX requests (would confuse the client code) and in debug mode
            if (!request.IsAjaxRequest() && request.Url != null && !request.Url.IsLoopback)
            {
                //disabled due to not working in Azure
            }
        }

        /// <summary>
        /// Nothing is needed once the action has run.
        /// </summary>
        public void OnActionExecuted(System.Web.Mvc.ActionExecutedContext filterContext)
        {
        }
    }
}
