/*
 * Wraps the Entity Framework context and ASP.NET Identity managers behind one object for user,
 * role, refresh-token and remember-me storage. The user manager and role manager share the same
 * GardanixContext, so identity changes and token changes go through one unit of work. Refresh
 * tokens are kept one per subject and client, and expired ones can be purged in bulk. Dispose
 * releases the context and both managers, so a repository should not be used after it is disposed.
 */
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Extensions;
using GARDANIX.Web.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Ocp.Authorization.RememberMe;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;

namespace GARDANIX.Web.DataLayer
{
    /// <summary>
    /// Also serves as the store behind the remember-me authorization component through
    /// IRememberMeRepository.
    /// </summary>
    public class GardanixRepository : IDisposable, IRememberMeRepository
    {
        private GardanixContext _ctx;

        private UserManager<ApplicationUser> _userManager;

		private RoleManager<IdentityRole> _roleManager;

		/// <summary>
		/// Builds its own context from the login database connection string and requires each user
		/// to have a unique email.
		/// </summary>
		public GardanixRepository()
        {
            _ctx = new GardanixContext(GardanixContext.GetLoginDBConnectionString());

			_userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(_ctx));
			_userManager.UserValidator = new UserValidator<ApplicationUser>(_userManager)
			{
				RequireUniqueEmail = true
			};

			_roleManager = new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(_ctx));
		}

        /// <summary>
        /// Uses the caller's context and user manager as given; no user validator is set here, so
        /// the unique-email rule of the default constructor is not applied.
        /// </summary>
        public GardanixRepository(GardanixContext context, UserManager<ApplicationUser> userManager)
        {
            _ctx = context;
            _userManager = userManager;
            _roleManager = new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(_ctx));
        }

        public async Task<IList<string>> GetUserRole(string userId)
        {
            return await _userManager.GetRolesAsync(userId);
        }

        /// <summary>
        /// Creates an already email-confirmed user, then assigns a single role; if the role cannot
        /// be added, the new user is deleted and the role failure result is returned instead of the
        /// creation success.
        /// </summary>
        public async Task<IdentityResult> RegisterUser(RegistrationModel userModel)
        {
            var user = new ApplicationUser
            {
                UserName = userModel.UserName,
                Email = userModel.Email,
                FullName = userModel.FullName,
                EmailConfirmed = true,
            };

            IdentityResult result = await _userManager.CreateAsync(user, userModel.Password);

            if (result.Succeeded)
            {
                var dbUser = await _userManager.FindByNameAsync(user.UserName);
                // The requested role value is mapped to its position in ROLE_TYPE_LIST; an unknown
                // value gives -1 and falls back to USER_LV, and a super-admin request is lowered
                // to ADMIN_LV, so registration can never create a super admin.
                int pos = Array.IndexOf<int>(BaseApiController.ROLE_TYPE_LIST, userModel.UserRole);
                if (pos < 0)
                {
                    pos = BaseApiController.USER_LV;
                }
                else
                {
                    if (pos == BaseApiController.SUPERADMIN_LV)
                    {
                        pos = BaseApiController.ADMIN_LV;
                    }

                }
                // The position found above indexes ROLE_TEXT_LIST, so both lists must stay in the
                // same order.
                string roleName = BaseApiController.ROLE_TEXT_LIST[pos];
				result = _userManager.AddToRole(dbUser.Id, roleName);
                if (!result.Succeeded)
                {
                    await _userManager.DeleteAsync(dbUser);
                }
            }
            return result;
		}

		public async Task<IdentityRole> FindRoleByIdAsync(string roleId)
		{
			return await _roleManager.FindByIdAsync(roleId);
		}

		public IdentityRole FindRoleById(string roleId)
		{
			return _roleManager.FindById(roleId);
		}

		public async Task<ApplicationUser> ValidateUserAsync(string userName, string password)
        {
            return await _userManager.FindAsync(userName, password);
        }

        public async Task<ApplicationUser> ValidateUserByUsernameOrEmailAsync(string userNameOrEmail, string password)
        {
			return await IdentityExtensions.ValidateUserByUsernameOrEmailAsync(_userManager, userNameOrEmail, password);
        }

        public async Task<ApplicationUser> FindUserByExternalLoginInfoAsync(UserLoginInfo loginInfo)
        {
            return await _userManager.FindAsync(loginInfo);
        }

        public async Task<ApplicationUser> FindUserByEmailAsync(string email)
        {
            return await _userManager.FindByEmailAsync(email);
        }

        public async Task<ApplicationUser> FindUserByNameAsync(string name)
        {
            return await _userManager.FindByNameAsync(name);
        }

        internal async Task<ApplicationUser> FindUserByIdAsync(string userId)
        {
            return await _userManager.FindByIdAsync(userId);
        }
        /// <summary>
        /// Returns a task just like FindUserByNameAsync, despite the missing Async suffix.
        /// </summary>
        public async Task<ApplicationUser> FindUserByName(string name)
        {
            return await _userManager.FindByNameAsync(name);
        }

        public async Task<IdentityResult> CreateUserAsync(ApplicationUser user)
        {
            return await _userManager.CreateAsync(user);
        }

        public async Task<IdentityResult> AddLoginAsync(string userId, UserLoginInfo login)
        {
            return await _userManager.AddLoginAsync(userId, login);
        }

        public Client FindClient(string clientId)
        {
            return _ctx.Clients.Find(clientId);
        }

        /// <summary>
        /// Keeps at most one token per subject and client: an existing match is removed and saved
        /// first, then the new token is added and saved, returning true when at least one row was
        /// written.
        /// </summary>
        public async Task<bool> AddRefreshToken(RefreshToken token)
        {
            try
            {
                var existingToken = _ctx.RefreshTokens.Where(r => r.Subject == token.Subject && r.ClientId == token.ClientId).FirstOrDefault();

                if (existingToken != null)
                {
                    await RemoveRefreshToken(existingToken);
                }

                _ctx.RefreshTokens.Add(token);

                return await _ctx.SaveChangesAsync() > 0;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false when no token has the given id, without touching the database.
        /// </summary>
        public async Task<bool> RemoveRefreshToken(string refreshTokenId)
        {
            var refreshToken = await _ctx.RefreshTokens.FindAsync(refreshTokenId);

            if (refreshToken != null)
            {
                _ctx.RefreshTokens.Remove(refreshToken);
                return await _ctx.SaveChangesAsync() > 0;
            }

            return false;
        }

        public async Task<bool> RemoveRefreshToken(RefreshToken refreshToken)
        {
            _ctx.RefreshTokens.Remove(refreshToken);
            return await _ctx.SaveChangesAsync() > 0;
        }

        public async Task<RefreshToken> FindRefreshToken(string refreshTokenId)
        {
            return await _ctx.RefreshTokens.FindAsync(refreshTokenId);
        }

        public List<RefreshToken> GetAllRefreshTokens()
        {
            return _ctx.RefreshTokens.ToList();
        }

        /// <summary>
        /// Returns false while the user's first refresh token is still within timetick seconds of
        /// its issue time, and true otherwise or when no token exists; for example, issued at
        /// 10:00:00 with timetick 60 and utcTime 10:00:30 gives 10:01:00, which is later, so false.
        /// </summary>
        public async Task<bool> CheckUserOnline(DateTime utcTime ,string UserName,double timetick)
        {
            var user = await _ctx.RefreshTokens.FirstOrDefaultAsync(x => x.Subject == UserName);
            if (user != null)
            {
                var time = user.IssuedUtc.AddSeconds(timetick);
                if (time.CompareTo(utcTime) == 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The managers are disposed around the shared context; none of the three may be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _roleManager.Dispose();
            _ctx.Dispose();
            _userManager.Dispose();

        }

        /// <summary>
        /// Commits whatever the shared context has pending, such as removals staged by
        /// RemoveExpiredUser.
        /// </summary>
        internal async Task SaveChangesAsync()
        {
			await _ctx.SaveChangesAsync();
        }

        /// <summary>
        /// Despite its name, this changes the user's password through the user manager and returns
        /// its result.
        /// </summary>
        internal async Task<IdentityResult> SaveChangesAsync(string userId, string oldPassword, string newPassword)
        {
           return await _userManager.ChangePasswordAsync(userId, oldPassword, newPassword);
        }

        #region Remember Me
        /// <summary>
        /// AddOrUpdate inserts or updates by primary key, and the change is saved immediately.
        /// </summary>
        public void AddOrUpdateRememberMeToken(IRememberMeToken tokenInfo)
        {
            _ctx.RememberMeTokens.AddOrUpdate(tokenInfo as RememberMeToken);
            _ctx.SaveChanges();
            return;
        }

        public IRememberMeToken FindRememberMeTokenBy(string userId, string ipAddress)
        {
            var tokenInfoResult = _ctx.RememberMeTokens.FirstOrDefault(t => t.UserId == userId && t.IpAddress == ipAddress);

            // Reload overwrites any cached values the context already tracks for this entity with
            // the current database row.
            if (tokenInfoResult != null)
                _ctx.Entry(tokenInfoResult).Reload();

            return tokenInfoResult;
        }

        public IRememberMeToken CreateRememberMeToken()
        {
            return new RememberMeToken();
        }

        #endregion

        /// <summary>
        /// Stages removal of every expired refresh token and saves only when at least one was
        /// found.
        /// </summary>
        public async Task RemoveExpireUserAndUpdateDB()
        {
            //remove expired user
            List<RefreshToken> allUser = GetAllRefreshTokens();
            if (RemoveExpiredUser(allUser).Count > 0)
            {
                await SaveChangesAsync();
            }
        }

        /// <summary>
        /// Expired entries are collected first and removed in a second loop, because removing from
        /// userList while iterating it would throw; the caller's list is changed in place and
        /// removals are only staged on the context.
        /// </summary>
        public List<RefreshToken> RemoveExpiredUser(List<RefreshToken> userList)
        {
            List<RefreshToken> expiredUserLst = new List<RefreshToken>();
            var currentTime = DateTime.UtcNow;
            foreach (var user in userList)
            {
                // A token expires once the current UTC time is strictly past ExpiresUtc.
                if (currentTime > user.ExpiresUtc)
                {
                    expiredUserLst.Add(user);
                }
            }

            foreach (var expiredUser in expiredUserLst)
            {
                this._ctx.RefreshTokens.Remove(expiredUser);
                userList.Remove(expiredUser);
            }
            return expiredUserLst;
        }

    }

    #region Entities
    /// <summary>
    /// The unique two-column index on UserId (order 1) and IpAddress (order 2) allows one
    /// remember-me token per user per IP address, the same pair FindRememberMeTokenBy searches on.
    /// </summary>
    public class RememberMeToken : IRememberMeToken
    {
        public Guid Id { get; set; }

        [MaxLength(45)]
        [Index("Index_UserID_IpAddress", 2, IsUnique = true)]
        public string IpAddress { get; set; }

        public string Token { get; set; }

        public DateTime TimeModified { get; set; }

        /// <summary>
        /// Links UserId to the User navigation property as its foreign key.
        /// </summary>
        [ForeignKey("User")]
        [Index("Index_UserID_IpAddress", 1, IsUnique = true)]
        public string UserId { get; set; }

        public ApplicationUser User { get; set; }
    }
    #endregion
}
