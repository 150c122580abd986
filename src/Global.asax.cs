using System;
using System.Data.Entity;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Migrations;
using GARDANIX.Web.Models.Business;
using Ocp.Authorization.RememberMe;

namespace GARDANIX.Web
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            BaseApiController.ServerStartTime = DateTime.Now;
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            InitializeDatabase();
            RememberMeManager.Instance.RepositoryFactory = () => new GardanixRepository();
            AuthConfig.Register();
        }

        /// <summary>Creates or migrates the database of GardanixContext, seeds it, and creates the KICHUB tables that are missing.</summary>
        public static void InitializeDatabase()
        {
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<GardanixContext, Configuration>());
            using (var context = new GardanixContext())
            {
                context.Database.Connection.Open(); // SQLite creates the database file when it is first opened
                context.Database.Initialize(false);
            }
            using (var adminTool = new AdminToolModel())
            {
                adminTool.UpgradeDatabase(false);
            }
        }
    }
}
