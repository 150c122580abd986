/*
 * Sets up Web API: routes come from route attributes, and each request goes through ApiLogHandler.
 */
using System.Web.Http;
using GARDANIX.Web.Controllers;

namespace GARDANIX.Web
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.MessageHandlers.Add(new ApiLogHandler());
        }
    }
}
