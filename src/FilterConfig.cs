/*
 * Adds filters that apply to every MVC action: HandleErrorAttribute for unhandled exceptions and
 * CanonicalUrlHttpsFilter around each action.
 */
using System.Web;
using System.Web.Mvc;
using MVCMongo.Code.Filters;

namespace MVCMongo
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new CanonicalUrlHttpsFilter());
        }
    }
}
