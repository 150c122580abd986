// Replacement for ASP.NET Identity 2 (Microsoft.AspNet.Identity), which is not served here: only the members
// that GARDANIX calls. Passwords are hashed as Identity 2 does (PBKDF2-HMAC-SHA1, 1000 rounds, 16-byte salt).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        /// <summary>
        /// Here an empty or null error list gives a success. Identity 2's public constructor always
        /// gives a failure, and for null it substitutes a default error message.
        /// </summary>
        public IdentityResult(params string[] errors)
        {
            Errors = errors ?? new string[0];
            Succeeded = Errors.Count() == 0;
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }

        public static IdentityResult Success { get { return new IdentityResult(); } }

        public static IdentityResult Failed(params string[] errors)
        {
            return new IdentityResult(errors);
        }
    }

    public class UserLoginInfo
    {
        public UserLoginInfo(string loginProvider, string providerKey)
        {
            LoginProvider = loginProvider;
            ProviderKey = providerKey;
        }

        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
    }

    public interface IIdentityValidator<in T>
    {
        Task<IdentityResult> ValidateAsync(T item);
    }

    public interface IUserStore<TUser> : IDisposable where TUser : IdentityUser
    {
        Task<TUser> FindByIdAsync(string userId);
        Task<TUser> FindByNameAsync(string userName);
        Task<TUser> FindByEmailAsync(string email);
        Task<TUser> FindAsync(UserLoginInfo login);
        Task CreateAsync(TUser user);
        Task UpdateAsync(TUser user);
        Task DeleteAsync(TUser user);
        Task AddLoginAsync(TUser user, UserLoginInfo login);
        Task<IList<string>> GetRolesAsync(TUser user);
        Task AddToRoleAsync(TUser user, string roleName);
        Task RemoveFromRoleAsync(TUser user, string roleName);
    }

    public interface IRoleStore<TRole> : IDisposable where TRole : IdentityRole
    {
        Task<TRole> FindByIdAsync(string roleId);
    }

    /// <summary>User names are letters, digits, @, _ and .; unique; the email, when required, valid and unique.</summary>
    public class UserValidator<TUser> : IIdentityValidator<TUser> where TUser : IdentityUser
    {
        private readonly UserManager<TUser> manager;

        public UserValidator(UserManager<TUser> manager)
        {
            this.manager = manager;
        }

        public bool RequireUniqueEmail { get; set; }

        public async Task<IdentityResult> ValidateAsync(TUser user)
        {
            var errors = new List<string>();
            // This name rule always applies. The stub has no AllowOnlyAlphanumericUserNames
            // switch, which Identity 2's UserValidator has and turns on by default.
            if (string.IsNullOrWhiteSpace(user.UserName) || !Regex.IsMatch(user.UserName, @"^[A-Za-z0-9@_\.]+$"))
                errors.Add(string.Format("User name {0} is invalid, can only contain letters or digits.", user.UserName));
            else
            {
                var owner = await manager.FindByNameAsync(user.UserName).ConfigureAwait(false);
                if (owner != null && owner.Id != user.Id)
                    errors.Add(string.Format("Name {0} is already taken.", user.UserName));
            }
            if (RequireUniqueEmail)
            {
                MailAddress address = null;
                try { address = new MailAddress(user.Email ?? ""); } catch (FormatException) { }
                if (address == null)
                    errors.Add(string.Format("Email '{0}' is invalid.", user.Email));
                else
                {
                    var owner = await manager.FindByEmailAsync(user.Email).ConfigureAwait(false);
                    if (owner != null && owner.Id != user.Id)
                        errors.Add(string.Format("Email '{0}' is already taken.", user.Email));
                }
            }
            return new IdentityResult(errors.ToArray());
        }
    }

    public class UserManager<TUser> : IDisposable where TUser : IdentityUser
    {
        /// <summary>
        /// The minimum length is fixed here. Identity 2 keeps it in a replaceable PasswordValidator
        /// property, a MinimumLengthValidator of 6 by default, which this stub lacks.
        /// </summary>
        private const int MinimumPasswordLength = 6;
        private readonly IUserStore<TUser> store;

        public UserManager(IUserStore<TUser> store)
        {
            this.store = store;
            UserValidator = new UserValidator<TUser>(this);
        }

        public IIdentityValidator<TUser> UserValidator { get; set; }

        public Task<TUser> FindByIdAsync(string userId) { return store.FindByIdAsync(userId); }
        public Task<TUser> FindByNameAsync(string userName) { return store.FindByNameAsync(userName); }
        public Task<TUser> FindByEmailAsync(string email) { return store.FindByEmailAsync(email); }
        public Task<TUser> FindAsync(UserLoginInfo login) { return store.FindAsync(login); }

        public async Task<TUser> FindAsync(string userName, string password)
        {
            var user = await store.FindByNameAsync(userName).ConfigureAwait(false);
            return user != null && VerifyPassword(user.PasswordHash, password) ? user : null;
        }

        public Task<IdentityResult> CreateAsync(TUser user)
        {
            return CreateAsync(user, null);
        }

        /// <summary>
        /// A null password creates the user with no hash, and FindAsync(userName, password) never
        /// matches such a user. Identity 2's CreateAsync(user, password) throws
        /// ArgumentNullException for a null password instead.
        /// </summary>
        public async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            var result = await UserValidator.ValidateAsync(user).ConfigureAwait(false);
            if (result.Succeeded && password != null)
                result = ValidatePassword(password);
            if (!result.Succeeded)
                return result;
            if (password != null)
                user.PasswordHash = HashPassword(password);
            user.SecurityStamp = Guid.NewGuid().ToString();
            await store.CreateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> DeleteAsync(TUser user)
        {
            await store.DeleteAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> ChangePasswordAsync(string userId, string currentPassword, string newPassword)
        {
            var user = await FindUserOrThrow(userId).ConfigureAwait(false);
            if (!VerifyPassword(user.PasswordHash, currentPassword))
                return IdentityResult.Failed("Incorrect password.");
            var result = ValidatePassword(newPassword);
            if (!result.Succeeded)
                return result;
            user.PasswordHash = HashPassword(newPassword);
            user.SecurityStamp = Guid.NewGuid().ToString();
            await store.UpdateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> AddLoginAsync(string userId, UserLoginInfo login)
        {
            var user = await FindUserOrThrow(userId).ConfigureAwait(false);
            if (await store.FindAsync(login).ConfigureAwait(false) != null)
                return IdentityResult.Failed("A user with that external login already exists.");
            await store.AddLoginAsync(user, login).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IList<string>> GetRolesAsync(string userId)
        {
            return await store.GetRolesAsync(await FindUserOrThrow(userId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public async Task<IdentityResult> AddToRoleAsync(string userId, string role)
        {
            var user = await FindUserOrThrow(userId).ConfigureAwait(false);
            if ((await store.GetRolesAsync(user).ConfigureAwait(false)).Contains(role, StringComparer.OrdinalIgnoreCase))
                return IdentityResult.Failed("User already in role.");
            await store.AddToRoleAsync(user, role).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> RemoveFromRolesAsync(string userId, params string[] roles)
        {
            var user = await FindUserOrThrow(userId).ConfigureAwait(false);
            var current = await store.GetRolesAsync(user).ConfigureAwait(false);
            foreach (var role in roles)
            {
                if (!current.Contains(role, StringComparer.OrdinalIgnoreCase))
                    return IdentityResult.Failed("User is not in role.");
                await store.RemoveFromRoleAsync(user, role).ConfigureAwait(false);
            }
            return IdentityResult.Success;
        }

        public void Dispose()
        {
            store.Dispose();
        }

        private async Task<TUser> FindUserOrThrow(string userId)
        {
            var user = await store.FindByIdAsync(userId).ConfigureAwait(false);
            if (user == null)
                throw new InvalidOperationException(string.Format("UserId not found: {0}.", userId));
            return user;
        }

        private static IdentityResult ValidatePassword(string password)
        {
            return string.IsNullOrWhiteSpace(password) || password.Length < MinimumPasswordLength
                ? IdentityResult.Failed(string.Format("Passwords must be at least {0} characters.", MinimumPasswordLength))
                : IdentityResult.Success;
        }

        // Base64 of 0x00, the 16-byte salt and the 32-byte PBKDF2 subkey.
        private static string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 1000))
            {
                var hash = new byte[49];
                Buffer.BlockCopy(pbkdf2.Salt, 0, hash, 1, 16);
                Buffer.BlockCopy(pbkdf2.GetBytes(32), 0, hash, 17, 32);
                return Convert.ToBase64String(hash);
            }
        }

        private static bool VerifyPassword(string hashedPassword, string password)
        {
            // A null password gives false here, while Identity 2's hasher throws
            // ArgumentNullException for it and gives false only for a null hash.
            if (hashedPassword == null || password == null)
                return false;
            var hash = Convert.FromBase64String(hashedPassword);
            if (hash.Length != 49 || hash[0] != 0)
                return false;
            var salt = new byte[16];
            Buffer.BlockCopy(hash, 1, salt, 0, 16);
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 1000))
            {
                var subkey = pbkdf2.GetBytes(32);
                var diff = 0;
                for (var i = 0; i < 32; i++)
                    diff |= subkey[i] ^ hash[17 + i];
                return diff == 0;
            }
        }
    }

    public class RoleManager<TRole> : IDisposable where TRole : IdentityRole
    {
        private readonly IRoleStore<TRole> store;

        public RoleManager(IRoleStore<TRole> store)
        {
            this.store = store;
        }

        public Task<TRole> FindByIdAsync(string roleId) { return store.FindByIdAsync(roleId); }

        public void Dispose()
        {
            store.Dispose();
        }
    }

    public static class UserManagerExtensions
    {
        public static TUser FindByName<TUser>(this UserManager<TUser> manager, string userName) where TUser : IdentityUser
        {
            return Run(() => manager.FindByNameAsync(userName));
        }

        public static IList<string> GetRoles<TUser>(this UserManager<TUser> manager, string userId) where TUser : IdentityUser
        {
            return Run(() => manager.GetRolesAsync(userId));
        }

        public static IdentityResult Create<TUser>(this UserManager<TUser> manager, TUser user, string password) where TUser : IdentityUser
        {
            return Run(() => manager.CreateAsync(user, password));
        }

        public static IdentityResult AddToRole<TUser>(this UserManager<TUser> manager, string userId, string role) where TUser : IdentityUser
        {
            return Run(() => manager.AddToRoleAsync(userId, role));
        }

        public static IdentityResult RemoveFromRoles<TUser>(this UserManager<TUser> manager, string userId, params string[] roles) where TUser : IdentityUser
        {
            return Run(() => manager.RemoveFromRolesAsync(userId, roles));
        }

        // Runs the asynchronous call on the caller's thread: the calls below never resume on its synchronization context.
        internal static T Run<T>(Func<Task<T>> call)
        {
            // Identity 2's synchronous extensions first start the call on a thread-pool task,
            // whereas this stub awaits it directly on the calling thread.
            return call().GetAwaiter().GetResult();
        }
    }

    public static class RoleManagerExtensions
    {
        public static TRole FindById<TRole>(this RoleManager<TRole> manager, string roleId) where TRole : IdentityRole
        {
            return UserManagerExtensions.Run(() => manager.FindByIdAsync(roleId));
        }
    }
}
