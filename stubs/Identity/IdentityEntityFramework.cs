// Replacement for ASP.NET Identity 2 (Microsoft.AspNet.Identity.EntityFramework), which is not served here:
// the users, roles, user-roles, logins and claims tables (AspNet*) kept through the application's own DbContext.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// This class carries fewer columns than Identity 2's IdentityUser, which also has PhoneNumber,
    /// PhoneNumberConfirmed, TwoFactorEnabled, LockoutEndDateUtc, LockoutEnabled and
    /// AccessFailedCount, so AspNetUsers maps only the members shown.
    /// </summary>
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
            Roles = new List<IdentityUserRole>();
            Logins = new List<IdentityUserLogin>();
            Claims = new List<IdentityUserClaim>();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; private set; }
        public virtual ICollection<IdentityUserLogin> Logins { get; private set; }
        public virtual ICollection<IdentityUserClaim> Claims { get; private set; }
    }

    public class IdentityRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
            Users = new List<IdentityUserRole>();
        }

        public IdentityRole(string roleName) : this()
        {
            Name = roleName;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public virtual ICollection<IdentityUserRole> Users { get; private set; }
    }

    public class IdentityUserRole
    {
        public string UserId { get; set; }
        public string RoleId { get; set; }
    }

    public class IdentityUserLogin
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string UserId { get; set; }
    }

    public class IdentityUserClaim
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }
        public virtual IDbSet<IdentityRole> Roles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The database is SQLite, whose provider knows no SQL Server "ntext": [Column] is read with such columns are nvarchar of any length.
            modelBuilder.Conventions.Remove<ColumnAttributeConvention>();
            modelBuilder.Properties().Having(p => p.GetCustomAttributes(typeof(ColumnAttribute), true).Cast<ColumnAttribute>().FirstOrDefault())
                .Configure((c, column) =>
                {
                    if (column.Name != null) c.HasColumnName(column.Name);
                    if (column.Order >= 0) c.HasColumnOrder(column.Order);
                    // This mapping applies to every entity the derived context maps, not only the
                    // AspNet tables. Identity 2's context leaves the [Column] convention in place.
                    if (column.TypeName != null) c.HasColumnType(column.TypeName == "ntext" ? "nvarchar" : column.TypeName);
                });

            var user = modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            user.HasMany(u => u.Roles).WithRequired().HasForeignKey(ur => ur.UserId);
            user.HasMany(u => u.Claims).WithRequired().HasForeignKey(uc => uc.UserId);
            user.HasMany(u => u.Logins).WithRequired().HasForeignKey(ul => ul.UserId);
            user.Property(u => u.UserName).IsRequired().HasMaxLength(256)
                .HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("UserNameIndex") { IsUnique = true }));
            user.Property(u => u.Email).HasMaxLength(256);

            modelBuilder.Entity<IdentityUserRole>().HasKey(r => new { r.UserId, r.RoleId }).ToTable("AspNetUserRoles");
            modelBuilder.Entity<IdentityUserLogin>().HasKey(l => new { l.LoginProvider, l.ProviderKey, l.UserId }).ToTable("AspNetUserLogins");
            modelBuilder.Entity<IdentityUserClaim>().ToTable("AspNetUserClaims");

            var role = modelBuilder.Entity<IdentityRole>().ToTable("AspNetRoles");
            role.Property(r => r.Name).IsRequired().HasMaxLength(256)
                .HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("RoleNameIndex") { IsUnique = true }));
            role.HasMany(r => r.Users).WithRequired().HasForeignKey(ur => ur.RoleId);
        }
    }

    /// <summary>Users, their roles and logins through the given context, which it never disposes.</summary>
    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        private readonly DbContext context;

        public UserStore(DbContext context)
        {
            this.context = context;
        }

        private DbSet<TUser> Users { get { return context.Set<TUser>(); } }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return Users.FirstOrDefaultAsync(u => u.Id == userId);
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            var upper = userName.ToUpper();
            return Users.FirstOrDefaultAsync(u => u.UserName.ToUpper() == upper);
        }

        public Task<TUser> FindByEmailAsync(string email)
        {
            var upper = email.ToUpper();
            return Users.FirstOrDefaultAsync(u => u.Email.ToUpper() == upper);
        }

        public Task<TUser> FindAsync(UserLoginInfo login)
        {
            return Users.FirstOrDefaultAsync(u => u.Logins.Any(l => l.LoginProvider == login.LoginProvider && l.ProviderKey == login.ProviderKey));
        }

        public Task CreateAsync(TUser user)
        {
            Users.Add(user);
            return context.SaveChangesAsync();
        }

        /// <summary>
        /// This only saves changes the context already tracks. Identity 2 marks the user Modified
        /// first, so a user this context does not track is written there but not here.
        /// </summary>
        public Task UpdateAsync(TUser user)
        {
            return context.SaveChangesAsync();
        }

        public Task DeleteAsync(TUser user)
        {
            Users.Remove(user);
            return context.SaveChangesAsync();
        }

        public Task AddLoginAsync(TUser user, UserLoginInfo login)
        {
            user.Logins.Add(new IdentityUserLogin { UserId = user.Id, LoginProvider = login.LoginProvider, ProviderKey = login.ProviderKey });
            return context.SaveChangesAsync();
        }

        public Task<IList<string>> GetRolesAsync(TUser user)
        {
            var roleIds = user.Roles.Select(r => r.RoleId).ToList();
            IList<string> names = context.Set<IdentityRole>().Where(r => roleIds.Contains(r.Id)).Select(r => r.Name).ToList();
            return Task.FromResult(names);
        }

        public Task AddToRoleAsync(TUser user, string roleName)
        {
            var role = context.Set<IdentityRole>().SingleOrDefault(r => r.Name.ToUpper() == roleName.ToUpper());
            if (role == null)
                throw new InvalidOperationException(string.Format("Role {0} does not exist.", roleName));
            user.Roles.Add(new IdentityUserRole { UserId = user.Id, RoleId = role.Id });
            return context.SaveChangesAsync();
        }

        public Task RemoveFromRoleAsync(TUser user, string roleName)
        {
            var role = context.Set<IdentityRole>().SingleOrDefault(r => r.Name.ToUpper() == roleName.ToUpper());
            var userRole = role == null ? null : user.Roles.FirstOrDefault(r => r.RoleId == role.Id);
            if (userRole != null)
                context.Set<IdentityUserRole>().Remove(userRole);
            return context.SaveChangesAsync();
        }

        public void Dispose()
        {
        }
    }

    public class RoleStore<TRole> : IRoleStore<TRole> where TRole : IdentityRole
    {
        private readonly DbContext context;

        public RoleStore(DbContext context)
        {
            this.context = context;
        }

        public Task<TRole> FindByIdAsync(string roleId)
        {
            return context.Set<TRole>().FirstOrDefaultAsync(r => r.Id == roleId);
        }

        public void Dispose()
        {
        }
    }
}
