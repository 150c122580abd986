/*
 * Seeds and updates the database after each Entity Framework migration. Seed runs five idempotent
 * steps in a fixed order: OAuth clients, identity roles, the built-in super-admin account,
 * permission entry points with their role mappings, and a backfill of search filter types. Every
 * step first checks what already exists and only inserts or corrects what is missing, so running
 * it repeatedly leaves the data unchanged. The static builder methods return the desired rows, and
 * Seed compares them against the database by name. LOGIN_TIMEOUT is the one shared value: it is
 * written into every client's refresh token lifetime, both when clients are created and on later
 * runs.
 */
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

    /// <summary>
    /// Migration settings for GardanixContext, with Seed holding all data initialisation; addclient
    /// lets code outside the migration pipeline run the same seeding.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<GardanixContext>
    {
        /// <summary>
        /// User name of the account Seed guarantees to exist and to hold only the super-admin role.
        /// </summary>
        public const string SuperAdminUserName = "admin";
        /// <summary>
        /// Starting value for LOGIN_TIMEOUT; it is written into client rows as the refresh token
        /// lifetime, in whatever unit that field uses elsewhere.
        /// </summary>
        public static readonly int DEFAULT_LOGIN_TIMEOUT = 7200;
        /// <summary>
        /// Public and writable, so whatever value it holds when Seed runs is written to every
        /// client, and the next run overwrites it again.
        /// </summary>
        public static int LOGIN_TIMEOUT = DEFAULT_LOGIN_TIMEOUT;

        /// <summary>
        /// With both flags set, Entity Framework applies model changes without an explicit
        /// migration class, even when applying them drops columns or data.
        /// </summary>
        public Configuration()
        {
            // Lets the schema follow the model automatically, with no hand-written migration
            // needed.
            AutomaticMigrationsEnabled = true;
            // Without this, an automatic migration that would remove data is refused and the
            // update stops.
            AutomaticMigrationDataLossAllowed = true;
        }

        /// <summary>
        /// Each step checks existing rows before writing, so the method can run after every
        /// migration without creating duplicates.
        /// </summary>
        protected override void Seed(GardanixContext context)
        {
            //  This method will be called after migrating to the latest version.
            //  Add seeding data to the database.

            //Seed Clients
            if (!context.Clients.Any())
            {
                // Clients are inserted only into an empty table; once any client exists, new
                // entries added to BuildClientsList are never inserted by this method.
                context.Clients.AddRange(BuildClientsList());
                context.SaveChanges();
            }
            else
            {
                // When clients already exist, only their refresh token lifetime is refreshed to
                // the current LOGIN_TIMEOUT; other fields stay as stored.
                UpdateClientsList(context.Clients);
                context.SaveChanges();
            }

            //Seed Roles

            foreach (var role in BuildRoles())
            {
                // The lookup queries the database, which does not see roles added earlier in this
                // loop and not yet saved, so role names in BuildRoles must be unique.
                if (context.Roles.FirstOrDefault(r => r.Name == role.Name) == null)
                {
                    // Only missing roles are added; existing roles are never renamed or removed.
                    context.Roles.Add(role);
                }
            }
            // Roles must be committed here, because the user manager below works on its own
            // context and sees only rows already in the database when it assigns roles.
            context.SaveChanges();

            //Seed Users
            var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new GardanixContext(GardanixContext.GetLoginDBConnectionString())));
            // The user manager uses a separate GardanixContext built from the login connection
            // string, so its changes are saved by the manager itself and not by the SaveChanges
            // calls on context.
            string[] userNameList = { SuperAdminUserName };
            // Only the super-admin name is listed, so the loop runs once; adding names here would
            // give each of them the same super-admin treatment.
            foreach (var userName in userNameList)
            {
                // Lookup by user name decides whether the account must be created; an existing
                // account keeps its password and profile.
                var user = userManager.FindByName(userName);
                if (user == null)
                {
                    // E-mail is the lower-cased user name plus the fixed domain written here, and
                    // FullName appends " User" to the name; for "admin" that gives FullName "admin
                    // User". The e-mail is marked confirmed at creation.
                    user = new ApplicationUser { UserName = userName, Email = $"{userName.ToLower()}@mail.example", FullName = $"{userName} User", EmailConfirmed = true };
                    // The initial password comes from the DefaultAdminPassword app setting and is
                    // used only when the account is created here.
                    userManager.Create(user, System.Configuration.ConfigurationManager.AppSettings["DefaultAdminPassword"]); // password
                }

                // Re-reads the account so the following calls use the stored record's Id, whether
                // the user was just created or already existed.
                var storedUser = userManager.FindByName(userName);
                // Current role names of the account, used to decide whether they must be reset.
                var roles = userManager.GetRoles(storedUser.Id);
                // Copy of the role names as they were before any change, used as the list to
                // remove in both reset branches below.
                string[] userRoles = roles.ToArray();
                // The role text is taken from BaseApiController's ROLE_TEXT_LIST at the
                // super-admin index, the same source BuildRoles uses, so the name matches a seeded
                // role.
                var superAdminRole = BaseApiController.ROLE_TEXT_LIST[BaseApiController.SUPERADMIN_LV];
                // Resets roles when super-admin is missing or when any extra role is present. For
                // example, roles [superadmin, user] has Count 2, so both are removed and only
                // superadmin is added back.
                if (!roles.Contains(superAdminRole) || roles.Count > 1)
                {
                    // All previously held roles are removed before the single super-admin role is
                    // added.
                    userManager.RemoveFromRoles(storedUser.Id, userRoles);
                    userManager.AddToRole(storedUser.Id, superAdminRole);
                    // Reloads the roles so the read-only check below sees the state after the
                    // reset.
                    roles = userManager.GetRoles(storedUser.Id);
                }

                // Role texts for the read-only check, looked up by level in the same way as above.
                var readOnlyUserRole = BaseApiController.ROLE_TEXT_LIST[BaseApiController.READONLY_USER_LV];
                var userRole = BaseApiController.ROLE_TEXT_LIST[BaseApiController.USER_LV];

                // If the account holds the read-only role, all roles from the earlier snapshot are
                // removed and the standard user role is added.
                if (roles.Contains(readOnlyUserRole))
                {
                    userManager.RemoveFromRoles(storedUser.Id, userRoles);
                    userManager.AddToRole(storedUser.Id, userRole);
                }
            }

            // Add new permissions to database
            var addedEntryPoints = new List<string>();
            // The complete desired permission list; only names not yet in the database are
            // inserted.
            var entryPoints = BuildEntryPoints();
            foreach (var entryPoint in entryPoints)
            {
                // Entry points are matched by Name only; changing the description of an existing
                // entry point here does not update the stored row.
                if (context.EntryPoints.FirstOrDefault(r => r.Name == entryPoint.Name) == null)
                {
                    context.EntryPoints.Add(entryPoint);
                    // Records which entry points are new in this run, so role mappings below are
                    // added only for them.
                    addedEntryPoints.Add(entryPoint.Name);
                }
            }

            // Role mappings are written only for entry points inserted in this run. Editing
            // BuildRoleEntryPoints for an entry point that already exists has no effect on the
            // database.
            if (addedEntryPoints.Any())
            {
                // Built only when needed; each mapping is filtered by whether its entry point is
                // new in this run.
                var roleEntryPoints = BuildRoleEntryPoints();
                foreach (var roleEntryPoint in roleEntryPoints)
                {
                    // Example: if a new name "X" is added to BuildEntryPoints and the role list
                    // has (admin, X) and (user, X), the next run inserts X and both mappings, and
                    // skips all mappings for older entry points.
                    if (addedEntryPoints.Contains(roleEntryPoint.EntryPointName))
                    {
                        // Matches an existing mapping on both role name and entry point name, so a
                        // pair already in the database is not added twice.
                        if (context.RoleEntryPoints.FirstOrDefault(r => r.RoleName == roleEntryPoint.RoleName && r.EntryPointName == roleEntryPoint.EntryPointName) == null)
                        {
                            context.RoleEntryPoints.Add(roleEntryPoint);
                        }
                    }
                }

                // One save commits both the new entry points and their mappings; when nothing was
                // added, nothing is saved here.
                context.SaveChanges();
            }

            // Update 'FilterType' column
            if (context.VPSearchFilters.Any())
            {
                // Backfill for filters without a type: rows where FilterType is null or None
                // become SearchFilter, and rows with any other type are left alone. After one run
                // no rows match, so later runs change nothing.
                var searchFilters = context.VPSearchFilters.Where(f => f.FilterType == null || f.FilterType == (int)VPSearchFilter.FilterTypeEnum.None);
                foreach (var filter in searchFilters)
                {
                    // The enum is stored as its int value, so the cast must match the column's
                    // integer type.
                    filter.FilterType = (int)VPSearchFilter.FilterTypeEnum.SearchFilter;
                }
                // Saves the changes tracked on the loaded filters.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Runs the full Seed against the given context, with all the same checks and writes as a
        /// migration run.
        /// </summary>
        public void addclient(GardanixContext context)
        {
            this.Seed(context);
        }

        /// <summary>
        /// The four roles that must exist, named from BaseApiController.ROLE_TEXT_LIST; Seed adds
        /// only those whose names are missing.
        /// </summary>
        private static IEnumerable<IdentityRole> BuildRoles()
        {
            return new List<IdentityRole>
            {
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[BaseApiController.SUPERADMIN_LV]),
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[BaseApiController.ADMIN_LV]),
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[BaseApiController.USER_LV]),
                new IdentityRole(BaseApiController.ROLE_TEXT_LIST[BaseApiController.READONLY_USER_LV])
            };
        }

        /// <summary>
        /// Desired OAuth clients, used only when the Clients table is empty. Each secret is stored
        /// as the value returned by Helper.GetHash, not as the literal given.
        /// </summary>
        private static IEnumerable<Client> BuildClientsList()
        {
            var clientsList = new List<Client>
            {
                new Client {
                    // The client Id is how an incoming request names its client, so changing it
                    // here affects only databases seeded after the change.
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

            // Both clients take their refresh token lifetime from LOGIN_TIMEOUT at the moment this
            // list is built.
            return clientsList;
        }

        /// <summary>
        /// Sets the refresh token lifetime on every client passed in; Seed passes the tracked
        /// DbSet, so all client rows are loaded and the changes are saved by the caller.
        /// </summary>
        private static void UpdateClientsList(IEnumerable<Client> clients)
        {
            foreach (var client in clients)
            {
                // The same value goes to every client; per-client lifetimes are not kept across
                // seed runs.
                client.RefreshTokenLifeTime = LOGIN_TIMEOUT;
            }
        }

        /// <summary>
        /// Every permission name the application knows, with a description whose bracketed prefix
        /// gives the screen or area it belongs to. Names are the lookup key, so renaming one makes
        /// Seed insert a new row beside the old one.
        /// </summary>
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

        /// <summary>
        /// Which roles get which entry points when those entry points are first inserted. The admin
        /// role is mapped to every entry point in BuildEntryPoints, and the super-admin role has no
        /// mappings here.
        /// </summary>
        private static IEnumerable<RoleEntryPoint> BuildRoleEntryPoints()
        {
            // Role names come from the same ROLE_TEXT_LIST indices as BuildRoles, so each mapping
            // matches a seeded role by name.
            string adminRole = BaseApiController.ROLE_TEXT_LIST[BaseApiController.ADMIN_LV];
            string userRole = BaseApiController.ROLE_TEXT_LIST[BaseApiController.USER_LV];
            string readOnlyUserRole = BaseApiController.ROLE_TEXT_LIST[BaseApiController.READONLY_USER_LV];
            // The user role is a subset of the admin list, without global settings changes, user
            // management, database management, auto backup, LDO and system status. The read-only
            // role is a subset of the user role, without the calls that save, rename, share or
            // delete search filters and without SaveDescription.
            return new List<RoleEntryPoint>
            {
                new RoleEntryPoint(adminRole, "GetTopProfile"),
                new RoleEntryPoint(adminRole, "GetOvenCpk"),
                new RoleEntryPoint(adminRole, "GetUserTaskNote"),
                new RoleEntryPoint(adminRole, "SaveUserTaskNote"),
                new RoleEntryPoint(adminRole, "GetUserSetting"),
                new RoleEntryPoint(adminRole, "SaveUserSetting"),
                new RoleEntryPoint(adminRole, "GetGlobalSetting"),
                new RoleEntryPoint(adminRole, "SaveGlobalSetting"),
                new RoleEntryPoint(adminRole, "RestartAndCleanServer"),
                new RoleEntryPoint(adminRole, "GetUnitSetting"),
                new RoleEntryPoint(adminRole, "GetUserList"),
                new RoleEntryPoint(adminRole, "GetYourselfInfo"),
                new RoleEntryPoint(adminRole, "Register"),
                new RoleEntryPoint(adminRole, "DeleteUserList"),
                new RoleEntryPoint(adminRole, "EditUserInfo2"),
                new RoleEntryPoint(adminRole, "BackupDatabase"),
                new RoleEntryPoint(adminRole, "RestoreDatabase"),
                new RoleEntryPoint(adminRole, "GetListBackupDatabase"),
                new RoleEntryPoint(adminRole, "DownloadBackupDatabase"),
                new RoleEntryPoint(adminRole, "DeleteBackupDatabase"),
                new RoleEntryPoint(adminRole, "UploadBackupFile"),
                new RoleEntryPoint(adminRole, "UploadFileCheckExist"),
                new RoleEntryPoint(adminRole, "GetRestoreWarning"),
                new RoleEntryPoint(adminRole, "SearchProfiles"),
                new RoleEntryPoint(adminRole, "GetSearchFilters"),
                new RoleEntryPoint(adminRole, "SaveSearchFilter"),
                new RoleEntryPoint(adminRole, "ChangeSearchFilterFavorite"),
                new RoleEntryPoint(adminRole, "DeleteSearchFilter"),
                new RoleEntryPoint(adminRole, "ChangeSearchFilterName"),
                new RoleEntryPoint(adminRole, "ChangeSearchFilterShareName"),
                new RoleEntryPoint(adminRole, "DeleteSharedSearchFilter"),
                new RoleEntryPoint(adminRole, "GetMainProfileByID"),
                new RoleEntryPoint(adminRole, "UpdateManualPrediction"),
                new RoleEntryPoint(adminRole, "UpdateTCsUsing"),
                new RoleEntryPoint(adminRole, "SaveDescription"),
                new RoleEntryPoint(adminRole, "GetMultipleManualProfilesSPCChart"),
                new RoleEntryPoint(adminRole, "SearchVPByBarcode"),
                new RoleEntryPoint(adminRole, "SearchProductionRuns"),
                new RoleEntryPoint(adminRole, "GetVPSearchFilters"),
                new RoleEntryPoint(adminRole, "SaveVPSearchFilter"),
                new RoleEntryPoint(adminRole, "ChangeVPSearchFilterFavorite"),
                new RoleEntryPoint(adminRole, "DeleteVPSearchFilter"),
                new RoleEntryPoint(adminRole, "ChangeVPSearchFilterName"),
                new RoleEntryPoint(adminRole, "ChangeVPSearchFilterShareName"),
                new RoleEntryPoint(adminRole, "DeleteSharedVPSearchFilter"),
                new RoleEntryPoint(adminRole, "RunSearchStepProduct"),
                new RoleEntryPoint(adminRole, "RunSearchStepLotID"),
                new RoleEntryPoint(adminRole, "GetSummaryRunSearch"),
                new RoleEntryPoint(adminRole, "GetProductionRunReport"),
                new RoleEntryPoint(adminRole, "GetProductionRunSPCChart"),
                new RoleEntryPoint(adminRole, "GetVirtualProfile_3"),
                new RoleEntryPoint(adminRole, "GetAutoBackupSetting"),
                new RoleEntryPoint(adminRole, "SetAutoBackupSetting"),
                new RoleEntryPoint(adminRole, "GetAutoBackupError"),
                new RoleEntryPoint(adminRole, "AckAutoBackupError"),
                new RoleEntryPoint(adminRole, "GetOvenList"),
                new RoleEntryPoint(adminRole, "GetLDOSetting"),
                new RoleEntryPoint(adminRole, "SetLDOSetting"),
                new RoleEntryPoint(adminRole, "SetGlobalLDOSetting"),
                new RoleEntryPoint(adminRole, "SetLDOData"),
                new RoleEntryPoint(adminRole, "GetSystemStatusReport"),
                
                new RoleEntryPoint(userRole, "GetTopProfile"),
                new RoleEntryPoint(userRole, "GetOvenCpk"),
                new RoleEntryPoint(userRole, "GetUserTaskNote"),
                new RoleEntryPoint(userRole, "SaveUserTaskNote"),
                new RoleEntryPoint(userRole, "GetUserSetting"),
                new RoleEntryPoint(userRole, "SaveUserSetting"),
                new RoleEntryPoint(userRole, "GetUnitSetting"),
                new RoleEntryPoint(userRole, "GetYourselfInfo"),
                new RoleEntryPoint(userRole, "EditUserInfo2"),
                new RoleEntryPoint(userRole, "SearchProfiles"),
                new RoleEntryPoint(userRole, "GetSearchFilters"),
                new RoleEntryPoint(userRole, "SaveSearchFilter"),
                new RoleEntryPoint(userRole, "ChangeSearchFilterFavorite"),
                new RoleEntryPoint(userRole, "DeleteSearchFilter"),
                new RoleEntryPoint(userRole, "ChangeSearchFilterName"),
                new RoleEntryPoint(userRole, "ChangeSearchFilterShareName"),
                new RoleEntryPoint(userRole, "DeleteSharedSearchFilter"),
                new RoleEntryPoint(userRole, "GetMainProfileByID"),
                new RoleEntryPoint(userRole, "UpdateManualPrediction"),
                new RoleEntryPoint(userRole, "UpdateTCsUsing"),
                new RoleEntryPoint(userRole, "SaveDescription"),
                new RoleEntryPoint(userRole, "GetMultipleManualProfilesSPCChart"),
                new RoleEntryPoint(userRole, "SearchVPByBarcode"),
                new RoleEntryPoint(userRole, "SearchProductionRuns"),
                new RoleEntryPoint(userRole, "GetVPSearchFilters"),
                new RoleEntryPoint(userRole, "SaveVPSearchFilter"),
                new RoleEntryPoint(userRole, "ChangeVPSearchFilterFavorite"),
                new RoleEntryPoint(userRole, "DeleteVPSearchFilter"),
                new RoleEntryPoint(userRole, "ChangeVPSearchFilterName"),
                new RoleEntryPoint(userRole, "ChangeVPSearchFilterShareName"),
                new RoleEntryPoint(userRole, "DeleteSharedVPSearchFilter"),
                new RoleEntryPoint(userRole, "RunSearchStepProduct"),
                new RoleEntryPoint(userRole, "RunSearchStepLotID"),
                new RoleEntryPoint(userRole, "GetSummaryRunSearch"),
                new RoleEntryPoint(userRole, "GetProductionRunReport"),
                new RoleEntryPoint(userRole, "GetProductionRunSPCChart"),
                new RoleEntryPoint(userRole, "GetVirtualProfile_3"),

                new RoleEntryPoint(readOnlyUserRole, "GetTopProfile"),
                new RoleEntryPoint(readOnlyUserRole, "GetOvenCpk"),
                new RoleEntryPoint(readOnlyUserRole, "GetUserTaskNote"),
                new RoleEntryPoint(readOnlyUserRole, "SaveUserTaskNote"),
                new RoleEntryPoint(readOnlyUserRole, "GetUserSetting"),
                new RoleEntryPoint(readOnlyUserRole, "SaveUserSetting"),
                new RoleEntryPoint(readOnlyUserRole, "GetUnitSetting"),
                new RoleEntryPoint(readOnlyUserRole, "GetYourselfInfo"),
                new RoleEntryPoint(readOnlyUserRole, "EditUserInfo2"),
                new RoleEntryPoint(readOnlyUserRole, "SearchProfiles"),
                new RoleEntryPoint(readOnlyUserRole, "GetSearchFilters"),
                new RoleEntryPoint(readOnlyUserRole, "GetMainProfileByID"),
                new RoleEntryPoint(readOnlyUserRole, "UpdateManualPrediction"),
                new RoleEntryPoint(readOnlyUserRole, "UpdateTCsUsing"),
                new RoleEntryPoint(readOnlyUserRole, "GetMultipleManualProfilesSPCChart"),
                new RoleEntryPoint(readOnlyUserRole, "SearchVPByBarcode"),
                new RoleEntryPoint(readOnlyUserRole, "SearchProductionRuns"),
                new RoleEntryPoint(readOnlyUserRole, "GetVPSearchFilters"),
                new RoleEntryPoint(readOnlyUserRole, "RunSearchStepProduct"),
                new RoleEntryPoint(readOnlyUserRole, "RunSearchStepLotID"),
                new RoleEntryPoint(readOnlyUserRole, "GetSummaryRunSearch"),
                new RoleEntryPoint(readOnlyUserRole, "GetProductionRunReport"),
                new RoleEntryPoint(readOnlyUserRole, "GetProductionRunSPCChart"),
                new RoleEntryPoint(readOnlyUserRole, "GetVirtualProfile_3")
            };
        }
    }
}
