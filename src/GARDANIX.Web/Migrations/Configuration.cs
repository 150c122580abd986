namespace GARDANIX.Web.Migrations
{
    using GARDANIX.Web.Controllers.Taltatia;
    using GARDANIX.Web.DataLayer;
    using GARDANIX.Web.Entities;
    using GARDANIX.Web.Models.DataClasses;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.EntityFramework;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;

    internal sealed class Configuration : DbMigrationsConfiguration<GardanixContext>
    {
        public const string SuperAdminUserName = "admin";
        public static readonly int DEFAULT_LOGIN_TIMEOUT = 7200;
        public static int LOGIN_TIMEOUT = DEFAULT_LOGIN_TIMEOUT;

        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(GardanixContext context)
        {
            //  This method will be called after migrating to the latest version.
            //  Add seeding data to the database.

            //Seed Clients
            if (!context.Clients.Any())
            {
                context.Clients.AddRange(BuildClientsList());
                context.SaveChanges();
            }
            else
            {
                UpdateClientsList(context.Clients);
                context.SaveChanges();
            }

            //Seed Roles

            foreach (var role in BuildRoles())
            {
                if (context.Roles.FirstOrDefault(r => r.Name == role.Name) == null)
                {
                    context.Roles.Add(role);
                }
            }
            context.SaveChanges();

            //Seed Users
            var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new GardanixContext(GardanixContext.GetLoginDBConnectionString())));
            string[] userNameList = { SuperAdminUserName };
            foreach (var userName in userNameList)
            {
                var user = userManager.FindByName(userName);
                if (user == null)
                {
                    user = new ApplicationUser { UserName = userName, Email = $"{userName.ToLower()}@mail.example", FullName = $"{userName} User", EmailConfirmed = true };
                    userManager.Create(user, System.Configuration.ConfigurationManager.AppSettings["DefaultAdminPassword"]); // password
                }

                var user2 = userManager.FindByName(userName);
                var roles = userManager.GetRoles(user2.Id);
                string[] userRoles = roles.ToArray();
                var adminRole = BaseApiController.ROLE_TEXT_LIST[3];
                if (!roles.Contains(adminRole) || roles.Count > 1)
                {
                    userManager.RemoveFromRoles(user2.Id, userRoles);
                    userManager.AddToRole(user2.Id, adminRole);
                    roles = userManager.GetRoles(user2.Id);
                }

                var superAdminRole = BaseApiController.ROLE_TEXT_LIST[0];
                var normalAdminRole = BaseApiController.ROLE_TEXT_LIST[1];

                if (roles.Contains(superAdminRole))
                {
                    userManager.RemoveFromRoles(user2.Id, userRoles);
                    userManager.AddToRole(user2.Id, normalAdminRole);
                }
            }

            // Add new permissions to database
            var addedEntryPoints = new List<string>();
            var entryPoints = BuildEntryPoints();
            foreach (var entryPoint in entryPoints)
            {
                if (context.EntryPoints.FirstOrDefault(r => r.Name == entryPoint.Name) == null)
                {
                    context.EntryPoints.Add(entryPoint);
                    addedEntryPoints.Add(entryPoint.Name);
                }
            }

            if (addedEntryPoints.Any())
            {
                var roleEntryPoints = BuildRoleEntryPoints();
                foreach (var roleEntryPoint in roleEntryPoints)
                {
                    if (addedEntryPoints.Contains(roleEntryPoint.EntryPointName))
                    {
                        if (context.RoleEntryPoints.FirstOrDefault(r => r.RoleName == roleEntryPoint.RoleName && r.EntryPointName == roleEntryPoint.EntryPointName) == null)
                        {
                            context.RoleEntryPoints.Add(roleEntryPoint);
                        }
                    }
                }

                context.SaveChanges();
            }

            // Update 'FilterType' column
            if (context.VPSearchFilters.Any())
            {
                var searchFilters = context.VPSearchFilters.Where(f => f.FilterType == null || f.FilterType == (int)VPSearchFilter.FilterTypeEnum.None);
                foreach (var filter in searchFilters)
                {
                    filter.FilterType = (int)VPSearchFilter.FilterTypeEnum.SearchFilter;
                }
                context.SaveChanges();
            }
        }

        public void addclient(GardanixContext context)
        {
            this.Seed(context);
        }

        private static IEnumerable<IdentityRole> BuildRoles()
        {
            return new List<IdentityRole>
            {
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[3]),
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[2]),
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[1]),
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[0])
            };
        }

        private static IEnumerable<Client> BuildClientsList()
        {
            var clientsList = new List<Client>
            {
                new Client {
                    Id = "webApp",
                    Secret = Helper.GetHash("<web-app-client-secret>"),
                    Name = "GARDANIX.Web Web Application",
                    ApplicationType = ApplicationTypes.JavaScript,
                    Active = true,
                    RefreshTokenLifeTime = LOGIN_TIMEOUT,
                    AllowedOrigin = "http://localhost:9100"
                },
                new Client {
                    Id = "iOSApp",
                    Secret = Helper.GetHash("<ios-app-client-secret>"),
                    Name = "GARDANIX.Web iOS Application",
                    ApplicationType = ApplicationTypes.NativeConfidential,
                    Active = true,
                    RefreshTokenLifeTime = LOGIN_TIMEOUT,
                    AllowedOrigin = "*"
                }
            };

            return clientsList;
        }

        private static void UpdateClientsList(IEnumerable<Client> clients)
        {
            foreach (var client in clients)
            {
                client.RefreshTokenLifeTime = LOGIN_TIMEOUT;
            }
        }

        private static IEnumerable<EntryPoint> BuildEntryPoints()
        {
            return new List<EntryPoint>
            {
                new EntryPoint("GetTopProfile", "(DB Manager) Get waring message when restore database"),
                new EntryPoint("GetOvenCpk", "(DashBoard) Get oven Cpk"),
                new EntryPoint("GetUserTaskNote", "(Dashboard) Get user's task/note"),
                new EntryPoint("SaveUserTaskNote", "(Dashboard) Edit user's task/note"),
                new EntryPoint("GetUserSetting", "(Reference) Get user's setting"),
                new EntryPoint("SaveUserSetting", "(Reference) Save user's setting"),
                new EntryPoint("GetGlobalSetting", "(Global Setting) Get global setting"),
                new EntryPoint("SaveGlobalSetting", "(Global Setting) Save global setting"),
                new EntryPoint("RestartAndCleanServer", "(Global Setting) Restart server"),
                new EntryPoint("GetUnitSetting", "(Global Setting) Get global unit setting"),
                new EntryPoint("GetUserList", "(User Manager) Get list of users"),
                new EntryPoint("Register", "(User Manager) Register a new user"),
                new EntryPoint("DeleteUserList", "(User Manager) Delete a list of users"),
                new EntryPoint("EditUserInfo2", "(User Manager) Edit information of an user"),
                new EntryPoint("GetYourselfInfo", "(User Manager) Get owner info user"),
                new EntryPoint("BackupDatabase", "(DB Manager) Backup database"),
                new EntryPoint("RestoreDatabase", "(DB Manager) Restore database"),
                new EntryPoint("GetListBackupDatabase", "(DB Manager) Get list of backup database"),
                new EntryPoint("DownloadBackupDatabase", "(DB Manager) Download backup database"),
                new EntryPoint("DeleteBackupDatabase", "(DB Manager) Delete backup database"),
                new EntryPoint("UploadBackupFile", "(DB Manager) Upload backup database file"),
                new EntryPoint("UploadFileCheckExist", "(DB Manager) Check name of backup database file is existed"),
                new EntryPoint("GetRestoreWarning", "(DB Manager) Get waring message when restore database"),
                new EntryPoint("SearchProfiles", "(Profile Search) Search profiles"),
                new EntryPoint("GetSearchFilters", "(Profile Search) Get profile search filters"),
                new EntryPoint("SaveSearchFilter", "(Profile Search) Save profile search filter"),
                new EntryPoint("ChangeSearchFilterFavorite", "(Profile Search) Change profile search filter favorite option"),
                new EntryPoint("DeleteSearchFilter", "(Profile Search) Delete profile search filter"),
                new EntryPoint("ChangeSearchFilterName", "(Profile Search) Change search filter name"),
                new EntryPoint("ChangeSearchFilterShareName", "(Profile Search) Change search fitler share name"),
                new EntryPoint("DeleteSharedSearchFilter", "(Profile Search) Delete shared search fitler"),
                new EntryPoint("GetMainProfileByID", "(View Profile) Get full profile information"),
                new EntryPoint("UpdateManualPrediction", "(View Profile) Update manual predition"),
                new EntryPoint("UpdateTCsUsing", "(View Profile) Update TC using"),
                new EntryPoint("SaveDescription", "(View Profile) Save profile description"),
                new EntryPoint("GetMultipleManualProfilesSPCChart", "(View VP) Display multiple manual profile SPC Chart"),
                new EntryPoint("SearchVPByBarcode", "(VP Search) Search VP by barcode"),
                new EntryPoint("SearchProductionRuns", "(VP Search) Search production runs"),
                new EntryPoint("GetVPSearchFilters", "(VP Search) Get vp search filters"),
                new EntryPoint("SaveVPSearchFilter", "(VP Search) Save vp search filter"),
                new EntryPoint("ChangeVPSearchFilterFavorite", "(VP Search) Change vp search filter favorite option"),
                new EntryPoint("DeleteVPSearchFilter", "(VP Search) Delete vp search filter"),
                new EntryPoint("ChangeVPSearchFilterName", "(VP Search) Change search filter name"),
                new EntryPoint("ChangeVPSearchFilterShareName", "(VP Search) Change search fitler share name"),
                new EntryPoint("DeleteSharedVPSearchFilter", "(VP Search) Delete shared search fitler"),
                new EntryPoint("RunSearchStepProduct", "(LotID Search) Search production runs group by product"),
                new EntryPoint("RunSearchStepLotID", "(LotID Search) Search production runs group by lotId"),
                new EntryPoint("GetSummaryRunSearch", "(LotID Search) Get min max pwi chart data"),
                new EntryPoint("GetProductionRunReport", "(View VP) Display production run summary"),
                new EntryPoint("GetProductionRunSPCChart", "(View VP) Display production run SPC Chart"),
                new EntryPoint("GetVirtualProfile_3", "(View VP) Get information of a board in the production run"),
                new EntryPoint("GetAutoBackupSetting", "(Auto Backup) Get auto backup setting."),
                new EntryPoint("SetAutoBackupSetting", "(Auto Backup) Set auto backup setting."),
                new EntryPoint("GetAutoBackupError", "(Auto Backup) Get auto backup error."),
                new EntryPoint("AckAutoBackupError", "(Auto Backup) Ack auto bakcup error."),
                new EntryPoint("GetOvenList", "(LDO) Get list of oven to config LDO for."),
                new EntryPoint("GetLDOSetting", "(LDO) Get LDO setting."),
                new EntryPoint("SetLDOSetting", "(LDO) Set LDO setting."),
                new EntryPoint("SetGlobalLDOSetting", "(LDO) Save LDO setting as default."),
                new EntryPoint("SetLDOData", "(LDO) Set LDO Data to export."),
                new EntryPoint("GetSystemStatusReport", "(AdminTool) Get system status report.")
            };
        }

        private static IEnumerable<RoleEntryPoint> BuildRoleEntryPoints()
        {
            string developerRole = BaseApiController.ROLE_TEXT_LIST[2];
            string superAdminRole = BaseApiController.ROLE_TEXT_LIST[1];
            string normalAdminRole = BaseApiController.ROLE_TEXT_LIST[0];
            return new List<RoleEntryPoint>
            {
                new RoleEntryPoint(developerRole, "GetTopProfile"),
                new RoleEntryPoint(developerRole, "GetOvenCpk"),
                new RoleEntryPoint(developerRole, "GetUserTaskNote"),
                new RoleEntryPoint(developerRole, "SaveUserTaskNote"),
                new RoleEntryPoint(developerRole, "GetUserSetting"),
                new RoleEntryPoint(developerRole, "SaveUserSetting"),
                new RoleEntryPoint(developerRole, "GetGlobalSetting"),
                new RoleEntryPoint(developerRole, "SaveGlobalSetting"),
                new RoleEntryPoint(developerRole, "RestartAndCleanServer"),
                new RoleEntryPoint(developerRole, "GetUnitSetting"),
                new RoleEntryPoint(developerRole, "GetUserList"),
                new RoleEntryPoint(developerRole, "GetYourselfInfo"),
                new RoleEntryPoint(developerRole, "Register"),
                new RoleEntryPoint(developerRole, "DeleteUserList"),
                new RoleEntryPoint(developerRole, "EditUserInfo2"),
                new RoleEntryPoint(developerRole, "BackupDatabase"),
                new RoleEntryPoint(developerRole, "RestoreDatabase"),
                new RoleEntryPoint(developerRole, "GetListBackupDatabase"),
                new RoleEntryPoint(developerRole, "DownloadBackupDatabase"),
                new RoleEntryPoint(developerRole, "DeleteBackupDatabase"),
                new RoleEntryPoint(developerRole, "UploadBackupFile"),
                new RoleEntryPoint(developerRole, "UploadFileCheckExist"),
                new RoleEntryPoint(developerRole, "GetRestoreWarning"),
                new RoleEntryPoint(developerRole, "SearchProfiles"),
                new RoleEntryPoint(developerRole, "GetSearchFilters"),
                new RoleEntryPoint(developerRole, "SaveSearchFilter"),
                new RoleEntryPoint(developerRole, "ChangeSearchFilterFavorite"),
                new RoleEntryPoint(developerRole, "DeleteSearchFilter"),
                new RoleEntryPoint(developerRole, "ChangeSearchFilterName"),
                new RoleEntryPoint(developerRole, "ChangeSearchFilterShareName"),
                new RoleEntryPoint(developerRole, "DeleteSharedSearchFilter"),
                new RoleEntryPoint(developerRole, "GetMainProfileByID"),
                new RoleEntryPoint(developerRole, "UpdateManualPrediction"),
                new RoleEntryPoint(developerRole, "UpdateTCsUsing"),
                new RoleEntryPoint(developerRole, "SaveDescription"),
                new RoleEntryPoint(developerRole, "GetMultipleManualProfilesSPCChart"),
                new RoleEntryPoint(developerRole, "SearchVPByBarcode"),
                new RoleEntryPoint(developerRole, "SearchProductionRuns"),
                new RoleEntryPoint(developerRole, "GetVPSearchFilters"),
                new RoleEntryPoint(developerRole, "SaveVPSearchFilter"),
                new RoleEntryPoint(developerRole, "ChangeVPSearchFilterFavorite"),
                new RoleEntryPoint(developerRole, "DeleteVPSearchFilter"),
                new RoleEntryPoint(developerRole, "ChangeVPSearchFilterName"),
                new RoleEntryPoint(developerRole, "ChangeVPSearchFilterShareName"),
                new RoleEntryPoint(developerRole, "DeleteSharedVPSearchFilter"),
                new RoleEntryPoint(developerRole, "RunSearchStepProduct"),
                new RoleEntryPoint(developerRole, "RunSearchStepLotID"),
                new RoleEntryPoint(developerRole, "GetSummaryRunSearch"),
                new RoleEntryPoint(developerRole, "GetProductionRunReport"),
                new RoleEntryPoint(developerRole, "GetProductionRunSPCChart"),
                new RoleEntryPoint(developerRole, "GetVirtualProfile_3"),
                new RoleEntryPoint(developerRole, "GetAutoBackupSetting"),
                new RoleEntryPoint(developerRole, "SetAutoBackupSetting"),
                new RoleEntryPoint(developerRole, "GetAutoBackupError"),
                new RoleEntryPoint(developerRole, "AckAutoBackupError"),
                new RoleEntryPoint(developerRole, "GetOvenList"),
                new RoleEntryPoint(developerRole, "GetLDOSetting"),
                new RoleEntryPoint(developerRole, "SetLDOSetting"),
                new RoleEntryPoint(developerRole, "SetGlobalLDOSetting"),
                new RoleEntryPoint(developerRole, "SetLDOData"),
                new RoleEntryPoint(developerRole, "GetSystemStatusReport"),
                
                new RoleEntryPoint(superAdminRole, "GetTopProfile"),
                new RoleEntryPoint(superAdminRole, "GetOvenCpk"),
                new RoleEntryPoint(superAdminRole, "GetUserTaskNote"),
                new RoleEntryPoint(superAdminRole, "SaveUserTaskNote"),
                new RoleEntryPoint(superAdminRole, "GetUserSetting"),
                new RoleEntryPoint(superAdminRole, "SaveUserSetting"),
                new RoleEntryPoint(superAdminRole, "GetUnitSetting"),
                new RoleEntryPoint(superAdminRole, "GetYourselfInfo"),
                new RoleEntryPoint(superAdminRole, "EditUserInfo2"),
                new RoleEntryPoint(superAdminRole, "SearchProfiles"),
                new RoleEntryPoint(superAdminRole, "GetSearchFilters"),
                new RoleEntryPoint(superAdminRole, "SaveSearchFilter"),
                new RoleEntryPoint(superAdminRole, "ChangeSearchFilterFavorite"),
                new RoleEntryPoint(superAdminRole, "DeleteSearchFilter"),
                new RoleEntryPoint(superAdminRole, "ChangeSearchFilterName"),
                new RoleEntryPoint(superAdminRole, "ChangeSearchFilterShareName"),
                new RoleEntryPoint(superAdminRole, "DeleteSharedSearchFilter"),
                new RoleEntryPoint(superAdminRole, "GetMainProfileByID"),
                new RoleEntryPoint(superAdminRole, "UpdateManualPrediction"),
                new RoleEntryPoint(superAdminRole, "UpdateTCsUsing"),
                new RoleEntryPoint(superAdminRole, "SaveDescription"),
                new RoleEntryPoint(superAdminRole, "GetMultipleManualProfilesSPCChart"),
                new RoleEntryPoint(superAdminRole, "SearchVPByBarcode"),
                new RoleEntryPoint(superAdminRole, "SearchProductionRuns"),
                new RoleEntryPoint(superAdminRole, "GetVPSearchFilters"),
                new RoleEntryPoint(superAdminRole, "SaveVPSearchFilter"),
                new RoleEntryPoint(superAdminRole, "ChangeVPSearchFilterFavorite"),
                new RoleEntryPoint(superAdminRole, "DeleteVPSearchFilter"),
                new RoleEntryPoint(superAdminRole, "ChangeVPSearchFilterName"),
                new RoleEntryPoint(superAdminRole, "ChangeVPSearchFilterShareName"),
                new RoleEntryPoint(superAdminRole, "DeleteSharedVPSearchFilter"),
                new RoleEntryPoint(superAdminRole, "RunSearchStepProduct"),
                new RoleEntryPoint(superAdminRole, "RunSearchStepLotID"),
                new RoleEntryPoint(superAdminRole, "GetSummaryRunSearch"),
                new RoleEntryPoint(superAdminRole, "GetProductionRunReport"),
                new RoleEntryPoint(superAdminRole, "GetProductionRunSPCChart"),
                new RoleEntryPoint(superAdminRole, "GetVirtualProfile_3"),

                new RoleEntryPoint(normalAdminRole, "GetTopProfile"),
                new RoleEntryPoint(normalAdminRole, "GetOvenCpk"),
                new RoleEntryPoint(normalAdminRole, "GetUserTaskNote"),
                new RoleEntryPoint(normalAdminRole, "SaveUserTaskNote"),
                new RoleEntryPoint(normalAdminRole, "GetUserSetting"),
                new RoleEntryPoint(normalAdminRole, "SaveUserSetting"),
                new RoleEntryPoint(normalAdminRole, "GetUnitSetting"),
                new RoleEntryPoint(normalAdminRole, "GetYourselfInfo"),
                new RoleEntryPoint(normalAdminRole, "EditUserInfo2"),
                new RoleEntryPoint(normalAdminRole, "SearchProfiles"),
                new RoleEntryPoint(normalAdminRole, "GetSearchFilters"),
                new RoleEntryPoint(normalAdminRole, "GetMainProfileByID"),
                new RoleEntryPoint(normalAdminRole, "UpdateManualPrediction"),
                new RoleEntryPoint(normalAdminRole, "UpdateTCsUsing"),
                new RoleEntryPoint(normalAdminRole, "GetMultipleManualProfilesSPCChart"),
                new RoleEntryPoint(normalAdminRole, "SearchVPByBarcode"),
                new RoleEntryPoint(normalAdminRole, "SearchProductionRuns"),
                new RoleEntryPoint(normalAdminRole, "GetVPSearchFilters"),
                new RoleEntryPoint(normalAdminRole, "RunSearchStepProduct"),
                new RoleEntryPoint(normalAdminRole, "RunSearchStepLotID"),
                new RoleEntryPoint(normalAdminRole, "GetSummaryRunSearch"),
                new RoleEntryPoint(normalAdminRole, "GetProductionRunReport"),
                new RoleEntryPoint(normalAdminRole, "GetProductionRunSPCChart"),
                new RoleEntryPoint(normalAdminRole, "GetVirtualProfile_3")
            };
        }
    }
}
