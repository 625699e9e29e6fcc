/*
 * Maps Web API requests under api/ to a controller by name with an optional id, so api/items and
 * api/items/3 both match.
 */
using System.Web;
using System.Web.Http;

namespace MVCMongo
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
