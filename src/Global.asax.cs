using System;
using System.Data.Entity;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Migrations;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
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

            // Runs ahead of InitializeDatabase so LOGIN_TIMEOUT is already read from the ini file
            // when the seed hands it out.
            LoadGlobalSettings();
            InitializeDatabase();
            // Each remember-me lookup gets a new GardanixRepository from this factory.
            RememberMeManager.Instance.RepositoryFactory = () => new GardanixRepository();
            using (var autoBackup = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
            {
                autoBackup.StartAutoBackupThread();
            }
            VTLDOController.LoadCurrentLDOSetting();
            AuthConfig.Register();
            Controllers.MES.MESBaseApiController.LoadMessageTextDictionary();
            AutouploaderController.InitRequestQueue();
            VantageLicenses.SetLocationList();
            VTARMViewerController.UpdateOvenFromDatabase();
            // MapPath turns the virtual SOLDER_PASTE_PATH into a physical path on the server.
            VTProcessWindowsController.solderPasteManager = new Models.Taltatia.SolderPaste(System.Web.Hosting.HostingEnvironment.MapPath(BaseApiController.SOLDER_PASTE_PATH));
        }

        protected void Application_End()
        {
            AutoBackupJob.StopGlobalAutoBackupThread();
        }

        /// <summary>Creates or migrates the database of GardanixContext, seeds it, and creates the KICHUB tables that are missing.</summary>
        public static void InitializeDatabase()
        {
            // The initializer is registered per context type and has to be set before the first
            // GardanixContext initializes, or the migrations are not applied.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<GardanixContext, Configuration>());
            using (var context = new GardanixContext())
            {
                context.Database.Connection.Open(); // SQLite creates the database file when it is first opened
                // With force false, the migrations run only when this context type has not yet
                // been initialized in this app domain.
                context.Database.Initialize(false);
            }
            using (var adminTool = new AdminToolModel())
            {
                adminTool.UpgradeDatabase(false);
            }
        }

        /// <summary>Loads from the settings files what the code reads from the start: the login timeout (before the seed gives it to the clients), the measure units and the languages.</summary>
        public static void LoadGlobalSettings()
        {
            using (var configModel = new ConfigModel())
            {
                Configuration.LOGIN_TIMEOUT = configModel.GetLoginTimeoutConfigFromIni();
                configModel.ApplyMeasureUnits();
                configModel.GetListLanguage();
            }
            ConfigModel.GetSystemLanguage();
        }
    }
}
