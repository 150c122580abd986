/*
 * Registers the MVC routes: .axd resource requests bypass routing; other paths map to controller,
 * action and optional id.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace GARDANIX.Web
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
