using System.Web;
using System.Web.Mvc;

namespace MVCMongo
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Shows the shared Error view for unhandled exceptions when custom errors are on.
            filters.Add(new HandleErrorAttribute());
        }
    }
}
