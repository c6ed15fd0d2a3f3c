/*
 * Registers attribute routes first, then a fallback route api/{controller}/{id} with id optional,
 * so a request such as api/ValEx is matched by controller name.
 */
using System.Web.Http;
using System.Web.SessionState;

namespace ElevatorApiEx
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API 路由
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
