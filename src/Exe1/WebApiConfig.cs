/*
 * Enables attribute routing and adds the convention route api/{controller}/{id} with an optional
 * id. Attribute routes are mapped first, so they are matched before the convention route.
 */
using System.Net.Http.Headers;
using System.Web.Http;

namespace Exe1
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services

            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
