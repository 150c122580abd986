/*
 * Entity Framework context that holds the ASP.NET Identity user and role tables for
 * ApplicationUser alongside the application's own tables: OAuth clients and refresh tokens,
 * remember-me tokens, per-user, per-oven and per-system settings, role-to-entry-point grants,
 * search filters and backup history. The parameterless constructor reads its connection string
 * from configuration, while the other takes one from the caller.
 */
using System.Configuration;

using GARDANIX.Web.Entities;
using GARDANIX.Web.Models.DataClasses;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Entity;

namespace GARDANIX.Web.DataLayer
{
    public class GardanixContext : IdentityDbContext<ApplicationUser>
    {
        /// <summary>
        /// Uses the configuration entry named GardanixContext, read by GetLoginDBConnectionString.
        /// </summary>
        public GardanixContext()
            : base(GetLoginDBConnectionString())
        {
        }

        public GardanixContext(string connectionString)
            : base(connectionString)
        {
        }

        public DbSet<Client> Clients { get; set; }

        public DbSet<RefreshToken> RefreshTokens { get; set; }

        public DbSet<RememberMeToken> RememberMeTokens { get; set; }

        public DbSet<UserSetting> UserSettings { get; set; }

        public DbSet<LDOSettingForOven> LDOSettingsForOven { get; set; }

        public DbSet<LDOSettingForSystem> LDOSettingsForSystem { get; set; }

        public DbSet<EntryPoint> EntryPoints { get; set; }

        public DbSet<RoleEntryPoint> RoleEntryPoints { get; set; }

        public virtual DbSet<VPSearchFilter> VPSearchFilters { get; set; }

        /// <summary>
        /// The property name differs from the entity, which maps to the BackupDatabaseHistory table
        /// through its Table attribute.
        /// </summary>
        public DbSet<BackupDatabaseInfo> DatabaseHistories { get; set; }

        /// <summary>
        /// The ConnectionStrings indexer returns null for an unknown name, so a missing
        /// GardanixContext entry throws NullReferenceException here.
        /// </summary>
        public static string GetLoginDBConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["GardanixContext"].ConnectionString;
        }
    }
}
