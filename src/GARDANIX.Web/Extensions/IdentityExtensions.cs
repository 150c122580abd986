/*
 * Adds a UserManager extension that checks a password for a user given either an email address or
 * a user name. The email match is tried first, and the user name is used otherwise.
 */
using System.Threading.Tasks;
using GARDANIX.Web.DataLayer;
using Microsoft.AspNet.Identity;

namespace GARDANIX.Web.Extensions
{
    public static class IdentityExtensions
    {
        public static async Task<ApplicationUser> ValidateUserByUsernameOrEmailAsync(this UserManager<ApplicationUser> userManager, string usernameOrEmail, string password)
        {
            var username = usernameOrEmail;
            // If the input matches an email, that user's name replaces it; otherwise the input is
            // passed on unchanged as a user name.
            var user = await userManager.FindByEmailAsync(usernameOrEmail);
            if (user != null)
                username = user.UserName;

            // FindAsync returns null when the name or password does not match, so the caller gets
            // null for a failed login.
            return await userManager.FindAsync(username, password);
        }
    }
}
